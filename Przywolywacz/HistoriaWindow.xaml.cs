/*
 * Lists the .log files in the logs folder, newest first, in a combo box; picking one reads its
 * entries through the shared JsonReaderWriter into listaWszystkichWezwan. The two date pickers
 * instead fill that list from every file whose month lies in the chosen range. Either way
 * FiltrHistoriiComboBox_SelectionChanged then copies the list into listaWezwan, sorts it newest
 * first and rebinds the grid, and the text box shows the selected row's description. Messages
 * appear in a modeless MyMessageBox while this window stays disabled, and a 500 ms timer enables
 * it again once the box sets its end flag. The two buttons export either the shown rows or every
 * log file to PDF.
 */
using Microsoft.Win32;
using Przywolywacz.Models;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using WpfStyle;

namespace Przywolywacz
{
    /// <summary>
    /// Logika interakcji dla klasy HistoriaWindow.xaml
    /// </summary>
    public partial class HistoriaWindow : Window
    {
        /// <summary>
        /// Log files found in the logs folder, sorted newest first. The date range search scans
        /// this list, and the full export receives it through the combo box.
        /// </summary>
        List<LogFile> logFiles = new List<LogFile>();
        private bool isClosed = false;

        private object IsClosedLock = new object();
        /// <summary>
        /// Reads and writes go through IsClosedLock, so any thread may check it; OnClosed sets it
        /// to true.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                lock (IsClosedLock) { return this.isClosed; }
            }
            set
            {
                lock (IsClosedLock) { this.isClosed = value; }
            }
        }

        public string logsFolderName;
        public string usersFile;
        public string appConfigFile;

        /// <summary>
        /// listaWezwan is what the grid shows, rebuilt newest first from listaWszystkichWezwan,
        /// which holds the entries loaded from one file or a date range; the grid's SelectedIndex
        /// indexes listaWezwan directly.
        /// </summary>
        public List<Wezwanie> listaWezwan;
        public List<Wezwanie> listaWszystkichWezwan;
        /// <summary>
        /// Non-null only while a box opened by myMessageBox_Show has not yet finished; the timer
        /// clears it.
        /// </summary>
        MyMessageBox messageBoxWindow;
        System.Windows.Threading.DispatcherTimer Timer_MyMessageBox;
        JsonReaderWriter<List<Wezwanie>> wezwaniaReaderWriter;

        public HistoriaWindow(JsonReaderWriter<List<Wezwanie>> readerWriter)
        {
            InitializeComponent();
            this.logsFolderName = System.IO.Path.Combine(MainWindow.filesFolder, MainWindow.logsFolderNameConst);
            this.usersFile = System.IO.Path.Combine(MainWindow.filesFolder, MainWindow.usersFileConst);
            this.appConfigFile = System.IO.Path.Combine(MainWindow.filesFolder, MainWindow.appConfigFileConst);
            // The lists are created only after InitializeComponent, so any handler raised before
            // this point sees them as null, which FiltrHistoriiComboBox_SelectionChanged guards
            // against.
            this.listaWezwan = new List<Wezwanie>();
            this.listaWszystkichWezwan = new List<Wezwanie>();
            this.wezwaniaReaderWriter = readerWriter;
            // Started here and stopped in OnClosed, so it polls for the window's whole life.
            Timer_MyMessageBox = new System.Windows.Threading.DispatcherTimer();
            Timer_MyMessageBox.Tick += new EventHandler(IRQ_Timer_MyMessageBox);
            Timer_MyMessageBox.Interval = new TimeSpan(0, 0, 0, 0, 500);
            Timer_MyMessageBox.Start();
            HistoriaWezwanComboBox_Initialize();
        }

        /// <summary>
        /// Pairs with myMessageBox_Show: once the box reports it has finished, this window is
        /// enabled again and the reference dropped, so later ticks do nothing.
        /// </summary>
        private void IRQ_Timer_MyMessageBox(object sender, System.EventArgs e)
        {
            if (this.messageBoxWindow != null)
            {
                if (this.messageBoxWindow.flagaKoncaSafe)
                {
                    this.IsEnabled = true;
                    this.messageBoxWindow = null;
                }
            }
        }

        /// <summary>
        /// With no rows or no selection, the description area is greyed out and its text emptied.
        /// </summary>
        private void AktualizujOpisWezwania()
        {
            if ((this.listaWezwan.Count == 0) || (this.WezwaniaDataGrid.SelectedIndex == -1))
            {
                this.OpisWezwaniaGrid_Disable();
                this.WezwanieInfoTextBox.Text = string.Empty;
                return;
            }

            this.WezwanieInfoTextBox.Text = this.listaWezwan.ElementAt(this.WezwaniaDataGrid.SelectedIndex).OpisWezwania;
        }

        private void OpisWezwaniaGrid_Disable()
        {
            this.OpisWezwaniaGrid.IsEnabled = false;
            // Szary
            this.WezwanieInfoTextBox.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(180, 180, 180)); 
        }
        private void OpisWezwaniaGrid_Enable()
        {
            this.OpisWezwaniaGrid.IsEnabled = true;
            // Bialy
            this.WezwanieInfoTextBox.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255)); 
        }
        private void FiltrHistoriiComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Returns early while either list is still null. Callers here pass null sender and
            // args, which are unused.
            if ((this.listaWezwan == null) || (this.listaWszystkichWezwan == null))
                return;

            listaWezwan.Clear();

            // Copies in reverse and then sorts with OrderByDescending, which is stable, so entries
            // with the same Data keep the reversed order, later-loaded first.
            for (int iter = this.listaWszystkichWezwan.Count - 1; iter >= 0; iter--)
                this.listaWezwan.Add(this.listaWszystkichWezwan.ElementAt(iter));

            // Clearing the selection before rebinding keeps SelectedIndex from pointing into the
            // old list, and the description is emptied to match.
            this.WezwaniaDataGrid.SelectedIndex = -1;
            this.AktualizujOpisWezwania();

            // This produces a new list instance, so the grid must be rebound below.
            this.listaWezwan = this.listaWezwan.OrderByDescending(x => x.Data).ToList();

            this.WezwaniaDataGrid_Refresh();
        }

        private void HistoriaWezwanComboBox_Initialize()
        {

            try
            {
                if (!Directory.Exists(this.logsFolderName))
                {
                    Directory.CreateDirectory(this.logsFolderName);
                }

                string[] files = Directory.GetFiles(this.logsFolderName);

                for (int i = 0; i < files.Length; i++)
                    files[i] = Path.GetFileName(files[i]);

                // Only names whose extension is exactly ".log" are kept; the comparison is
                // case-sensitive, so ".LOG" files are skipped.
                for (int i = 0; i < files.Length; i++)
                    if (Path.GetExtension(files[i]).Equals(".log"))
                        this.logFiles.Add(new LogFile(Path.GetFileNameWithoutExtension(files[i]), this.logsFolderName));

                // Newest first, so SelectedIndex 0 below selects the most recent file.
                logFiles = logFiles.OrderByDescending(x => x.dateTime).ToList();

                this.HistoriaWezwanComboBox.ItemsSource = logFiles;
                this.HistoriaWezwanComboBox.DisplayMemberPath = "NameToShow";
                this.HistoriaWezwanComboBox.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // Shown once the window is up, since a message box needs an owner that has been shown.
                this.Dispatcher.BeginInvoke(new Action(() => this.myMessageBox_Show("Nie udało się wczytać historii wezwań: " + ex.Message, "Historia wezwań")));
            }
        }

        private void HistoriaWezwanComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Loads the chosen file into listaWszystkichWezwan, replacing any date range result,
            // and then reuses the filter step to sort and show it.
            LogFile temp = (LogFile)this.HistoriaWezwanComboBox.SelectedItem;
            this.wezwaniaReaderWriter.Read(temp.FilePath, out this.listaWszystkichWezwan);
            this.WezwaniaDataGrid.SelectedIndex = -1;
            this.FiltrHistoriiComboBox_SelectionChanged(null, null);
        }

        private void WezwaniaDataGrid_Initialize()
        {
            this.WezwaniaDataGrid.ItemsSource = this.listaWezwan;
            this.WezwaniaDataGrid.SelectedIndex = -1;
            this.AktualizujOpisWezwania();
        }
        private void WezwaniaDataGrid_Refresh()
        {
            // Setting null first forces a rebind even when the same list instance is assigned
            // again, since a plain List raises no change notifications.
            this.WezwaniaDataGrid.ItemsSource = null;
            this.WezwaniaDataGrid.ItemsSource = this.listaWezwan;
            this.WezwaniaDataGrid.Items.Refresh();
        }
        private void WezwaniaDataGrid_Enable()
        {
            this.WezwaniaDataGrid.IsEnabled = true;
        }

        private void WezwaniaDataGrid_Disable()
        {
            this.WezwaniaDataGrid.IsEnabled = false;
        }

        private void WezwaniaDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Deselection is ignored here; code that clears the selection updates the description
            // itself.
            if (this.WezwaniaDataGrid.SelectedIndex == -1)
                return;
            this.AktualizujOpisWezwania();
        }

        /// <summary>
        /// Disables this window and shows a modeless box centred on it, which makes the box behave
        /// as modal. IRQ_Timer_MyMessageBox enables the window again when the box sets
        /// flagaKoncaSafe.
        /// </summary>
        public void myMessageBox_Show(string description, string title)
        {
            this.IsEnabled = false;
            this.messageBoxWindow = new MyMessageBox(title, description);
            this.messageBoxWindow.flagaKoncaSafe = false;
            this.messageBoxWindow.Owner = this;
            this.messageBoxWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.messageBoxWindow.Show();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // Stopping the timer ends the polling once the window is gone; IsClosed is set last.
            Timer_MyMessageBox.Stop();
            IsClosed = true;
        }

        private void ExitButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinimalizeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Window.GetWindow(this).WindowState = WindowState.Minimized;
        }

        private void ZapiszPelnaHistorie_Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sf = new SaveFileDialog();
            sf.FileName = "historia";
            sf.DefaultExt = "pdf";

            if (sf.ShowDialog() == true)
            {
                // Passes every listed log file plus the reader, so the export covers the whole
                // history and not just the rows shown.
                PdfWritter.WriteHistorieWezwanToFile(sf.FileName, this.HistoriaWezwanComboBox.ItemsSource as List<LogFile>, this.wezwaniaReaderWriter);
            }
        }

        private void ZapiszHistorie_Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sf = new SaveFileDialog();
            sf.FileName = "historia";
            sf.DefaultExt = "pdf";

            if (sf.ShowDialog() == true)
            {
                // Exports exactly what the grid shows, which is the current file or date range,
                // newest first.
                PdfWritter.WriteListeWezwanToFile(sf.FileName, this.WezwaniaDataGrid.ItemsSource as List<Wezwanie>);
            }
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Nothing is loaded until both dates are set, but the finally block still
                // refreshes the grid.
                if ((this.From_Calendar.SelectedDate == null) || (this.To_Calendar.SelectedDate == null)) return;

                this.listaWszystkichWezwan.Clear();

                // The list is already cleared at this point, so a reversed range leaves the grid
                // empty.
                if (this.From_Calendar.SelectedDate > this.To_Calendar.SelectedDate) return;

                // Files are matched by month only: each file's dateTime is reduced to the first of
                // its month and compared with the months of the two chosen dates.
                DateTime fromMonth = new DateTime(this.From_Calendar.SelectedDate.Value.Year, this.From_Calendar.SelectedDate.Value.Month, 1);
                DateTime toMonth = new DateTime(this.To_Calendar.SelectedDate.Value.Year, this.To_Calendar.SelectedDate.Value.Month, 1);

                foreach (var file in this.logFiles)
                {
                    DateTime fileMonth = new DateTime(file.dateTime.Year, file.dateTime.Month, 1);
                    if (fileMonth >= fromMonth && fileMonth <= toMonth)
                    {
                        List<Wezwanie> temp;
                        this.wezwaniaReaderWriter.Read(file.FilePath, out temp);

                        // Inside a matching file only each entry's day number is checked, which
                        // holds only if a file's entries fall in that file's own month. Example:
                        // from the 20th of one month to the 5th two months later keeps days 20 and
                        // on from the first file, all of the middle file and days 1 to 5 of the
                        // last. When both dates share a month, only days between the two day
                        // numbers are kept.
                        if (toMonth == fromMonth)
                        {
                            var list = temp.FindAll(x => x.Data.Day >= this.From_Calendar.SelectedDate.Value.Day && x.Data.Day <= this.To_Calendar.SelectedDate.Value.Day);
                            this.listaWszystkichWezwan.AddRange(list);
                        }
                        else if (fileMonth == fromMonth)
                        {
                            var list = temp.FindAll(x => x.Data.Day >= this.From_Calendar.SelectedDate.Value.Day);
                            this.listaWszystkichWezwan.AddRange(list);
                        }
                        else if (fileMonth == toMonth)
                        {
                            var list = temp.FindAll(x => x.Data.Day <= this.To_Calendar.SelectedDate.Value.Day);
                            this.listaWszystkichWezwan.AddRange(list);
                        }
                        else
                            this.listaWszystkichWezwan.AddRange(temp);
                    }
                }
            }
            finally
            {
                // Always rebuilds the shown list from listaWszystkichWezwan, even after an early
                // return or an exception while reading.
                this.FiltrHistoriiComboBox_SelectionChanged(null, null);
            }
        }
    }
}
