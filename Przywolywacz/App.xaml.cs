using System.Windows;

namespace Przywolywacz
{
    /// <summary>
    /// Logika interakcji dla klasy App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
