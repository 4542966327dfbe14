using System.IO;

namespace Przywolywacz.Properties
{
    /// <summary>
    /// Zasoby wbudowane w program
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Dźwięk wezwania (Resources/beep.wav)
        /// </summary>
        public static Stream beep
        {
            get { return typeof(Resources).Assembly.GetManifestResourceStream("Przywolywacz.Resources.beep.wav"); }
        }
    }
}
