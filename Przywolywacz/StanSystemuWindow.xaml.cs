using Przywolywacz.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Przywolywacz
{
    /// <summary>
    /// Logika interakcji dla klasy StanSystemu.xaml
    /// </summary>
    public partial class StanSystemuWindow : Window
    {
        private bool isClosed = false;
        public bool IsClosed
        {
            get
            {
                lock (IsClosedLock)
                {
                    return isClosed;
                }
            }
            set
            {
                lock (IsClosedLock)
                {
                    isClosed = value;
                }
            }
        }
        private object IsClosedLock = new object();

        public string logsFolderName;
        public string usersFile;
        public string appConfigFile;

        public List<Uzytkownik> listaUzytkownikow;
        private JsonReaderWriter<List<Uzytkownik>> uzytkownicyReaderWriter;

        /// <summary>
        /// Initializes a new instance of the <see cref="StanSystemuWindow"/> class.
        /// </summary>
        public StanSystemuWindow(JsonReaderWriter<List<Uzytkownik>> readerWriter)
        {
            InitializeComponent();
            logsFolderName = Path.Combine(MainWindow.filesFolder, MainWindow.logsFolderNameConst);
            usersFile = Path.Combine(MainWindow.filesFolder, MainWindow.usersFileConst);
            appConfigFile = Path.Combine(MainWindow.filesFolder, MainWindow.appConfigFileConst);
            uzytkownicyReaderWriter = readerWriter;
            uzytkownicyReaderWriter.Read(usersFile, out listaUzytkownikow);
            UzytkownicyDataGrid_Refresh();
        }

        /// <summary>
        /// Uzytkownicies the datagrid refresh.
        /// </summary>
        public void UzytkownicyDataGrid_Refresh()
        {
            UzytkownicyDataGrid.ItemsSource = null;
            listaUzytkownikow.RemoveAll(x => x.NrUzytkownika > 1000);
            listaUzytkownikow = listaUzytkownikow.OrderBy(x => x.batteryIsOkay).ToList();
            UzytkownicyDataGrid.ItemsSource = listaUzytkownikow;
            UzytkownicyDataGrid.Items.Refresh();
        }

        #region OnMouse movements
        /// <summary>
        /// Move Window on click
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Closed"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.IsClosed = true;
        }

        /// <summary>
        /// Handles the Click event of the ExitButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the MinimalizeButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void MinimalizeButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).WindowState = WindowState.Minimized;
        }
        #endregion

        /// <summary>
        /// Handles the Click event of the OdswiezButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OdswiezButton_Click(object sender, RoutedEventArgs e)
        {
            uzytkownicyReaderWriter.Read(usersFile, out listaUzytkownikow);
            UzytkownicyDataGrid_Refresh();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState != WindowState.Minimized)
            {
                OdswiezButton_Click(null, null);
            }
        }
    }
}
