using Przywolywacz.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WpfStyle;

namespace Przywolywacz
{
    /// <summary>
    /// Logika interakcji dla klasy AdministracjaWindow.xaml
    /// </summary>
    public partial class AdministracjaWindow : Window
    {
        #region Flagi
        /// <summary>
        /// These flags are read and written by this window's UI thread and by the listener thread
        /// in MainWindow, so every access goes through FlagiLock. Each get or set is locked on its
        /// own, so a check followed by a set is not atomic.
        /// </summary>
        private object FlagiLock = new object();

        bool isClosed = false;
        public bool IsClosed
        {
            get { lock (FlagiLock) { return isClosed; } }
            set { lock (FlagiLock) { isClosed = value; } }
        }
        bool wuczaniePilotaAktywne = false;
        public bool WuczaniePilotaAktywne
        {
            get { lock (FlagiLock) { return wuczaniePilotaAktywne; } }
            set { lock (FlagiLock) { wuczaniePilotaAktywne = value; } }
        }
        bool wuczanieTFTAktywne = false;
        public bool WuczanieTFTAktywne
        {
            get { lock (FlagiLock) { return wuczanieTFTAktywne; } }
            set { lock (FlagiLock) { wuczanieTFTAktywne = value; } }
        }
        bool aktualizacjaTFTAktywne = false;
        public bool AktualizacjaTFTAktywne
        {
            get { lock (FlagiLock) { return aktualizacjaTFTAktywne; } }
            set { lock (FlagiLock) { aktualizacjaTFTAktywne = value; } }
        }
        bool komunikacjaZ_TFT_wToku = false;
        public bool KomunikacjaZ_TFT_wToku
        {
            get { lock (FlagiLock) { return komunikacjaZ_TFT_wToku; } }
            set { lock (FlagiLock) { komunikacjaZ_TFT_wToku = value; } }
        }
        bool bladWuczaniaPilota = false;
        public bool BladWuczaniaPilota
        {
            get { lock (FlagiLock) { return bladWuczaniaPilota; } }
            set { lock (FlagiLock) { bladWuczaniaPilota = value; } }
        }
        bool odczytanoNowegoPilota = false;
        public bool OdczytanoNowegoPilota
        {
            get { lock (FlagiLock) { return odczytanoNowegoPilota; } }
            set { lock (FlagiLock) { odczytanoNowegoPilota = value; } }
        }
        byte[] odczytaneNadaneId = null;
        public byte[] OdczytaneNadaneId
        {
            get { lock (FlagiLock) { return odczytaneNadaneId; } }
            set { lock (FlagiLock) { odczytaneNadaneId = value; } }
        }
        int sygnalizacjaTFT = 0;
        public int SygnalizacjaTFT
        {
            get { lock (FlagiLock) { return sygnalizacjaTFT; } }
            set { lock (FlagiLock) { sygnalizacjaTFT = value; } }
        }
        InfoWindow infoWindow = null;
        public InfoWindow InfoWindowSafe
        {
            get { lock (FlagiLock) { return infoWindow; } }
            set { lock (FlagiLock) { infoWindow = value; } }
        }
        /// <summary>
        /// This setter writes UI controls, so it may only run on the UI thread. MainWindow calls it
        /// through Dispatcher.BeginInvoke.
        /// </summary>
        public bool ModulIsConnected
        {
            set
            {
                if (value)
                {
                    ModulLabel.Content = "wykryto moduł Proxima";
                    ModulLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0x1A, 0xDE, 0x1A));
                }
                else
                {
                    ModulLabel.Content = "nie wykryto modułu Proxima";
                    ModulLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0xFF, 0x4D, 0x4D));
                }
            }
        }
        #endregion

        public string usersFile;
        public string appConfigFile;
        JsonReaderWriter<List<Uzytkownik>> uzytkownicyReaderWriter;
        JsonReaderWriter<KonfiguracjaAplikacji> konfiguracjaReaderWriter;
        DispatcherTimer Timer_Wczytywanie;
        DispatcherTimer Timer_MyMessageBox;
        MyMessageBox messageBoxWindow;

        // numer i nazwa podane przy rozpoczęciu uczenia
        int nrWczytywanego;
        string nazwaWczytywanego;

        /// <summary>
        /// Both reader/writer objects are shared with MainWindow. Its listener thread locks the
        /// users one while it reads and rewrites the users file.
        /// </summary>
        public AdministracjaWindow(JsonReaderWriter<List<Uzytkownik>> uzytkownicy, JsonReaderWriter<KonfiguracjaAplikacji> konfiguracja)
        {
            InitializeComponent();
            usersFile = Path.Combine(MainWindow.filesFolder, MainWindow.usersFileConst);
            appConfigFile = Path.Combine(MainWindow.filesFolder, MainWindow.appConfigFileConst);
            uzytkownicyReaderWriter = uzytkownicy;
            konfiguracjaReaderWriter = konfiguracja;
            Ustawienia_Wczytaj();

            Timer_Wczytywanie = new DispatcherTimer();
            Timer_Wczytywanie.Tick += new EventHandler(IRQ_Timer_Wczytywanie);
            Timer_Wczytywanie.Interval = new TimeSpan(0, 0, 0, 0, 500);
            Timer_Wczytywanie.Start();

            Timer_MyMessageBox = new DispatcherTimer();
            Timer_MyMessageBox.Tick += new EventHandler(IRQ_Timer_MyMessageBox);
            Timer_MyMessageBox.Interval = new TimeSpan(0, 0, 0, 0, 500);
            Timer_MyMessageBox.Start();
        }

        #region Timery
        /// <summary>
        /// Polls every 500 ms for results left by the listener thread. The success branch is tested
        /// first, so an error flag is acted on only when no new ID has arrived.
        /// </summary>
        void IRQ_Timer_Wczytywanie(Object sender, EventArgs e)
        {
            // Opens the progress window once per TFT transfer; the null check stops later ticks
            // from opening another. Its maximum of 336 matches the last block index the listener
            // reports.
            if ((KomunikacjaZ_TFT_wToku == true) && (InfoWindowSafe == null))
            {
                InfoWindow okno = new InfoWindow("Monitor TFT", "Trwa przesyłanie danych do monitora TFT...", true, 0, 336);
                okno.Owner = this;
                okno.Show();
                InfoWindowSafe = okno;
            }

            // The listener sets the flag and the ID in separate steps, so both must be present
            // before saving.
            if ((OdczytanoNowegoPilota == true) && (OdczytaneNadaneId != null))
            {
                // Saved before ZakonczUczenie, because that call clears the flags and closes the
                // progress window.
                ZapiszWczytanegoUzytkownika(OdczytaneNadaneId);
                ZakonczUczenie();
                DataGrids_Refresh();
                myMessageBox_Show("Urządzenie nr " + nrWczytywanego + " zostało wczytane.", "Uczenie zakończone");
            }
            else if (BladWuczaniaPilota == true)
            {
                ZakonczUczenie();
                myMessageBox_Show("Nie udało się wczytać urządzenia.", "Błąd uczenia");
            }
        }
        /// <summary>
        /// Re-enables the window once the last message box opened from here reports that it has
        /// finished.
        /// </summary>
        void IRQ_Timer_MyMessageBox(Object sender, EventArgs e)
        {
            if (messageBoxWindow != null)
            {
                if (messageBoxWindow.flagaKoncaSafe == true)
                {
                    this.IsEnabled = true;
                    messageBoxWindow = null;
                }
            }
        }
        #endregion

        #region Uczenie
        private void WczytajPilotaButton_Click(object sender, RoutedEventArgs e)
        {
            // Pilots take numbers 1 to 1000 and monitors take 1001 to 1011. The grids split the
            // same list at 1000.
            if (!SprawdzDane(NrPilotaTextBox.Text, NazwaPilotaTextBox.Text, 1, 1000))
                return;
            ZakonczUczenie(); // czyści poprzednie uczenie i jego wynik
            // Set only after the clear, so the listener never sees a new request together with an
            // old result.
            WuczaniePilotaAktywne = true;
            UczenieLabel.Content = "Trwa uczenie pilota nr " + nrWczytywanego;
        }
        private void WczytajTFTButton_Click(object sender, RoutedEventArgs e)
        {
            if (!SprawdzDane(NrTFTTextBox.Text, NazwaTFTTextBox.Text, 1001, 1011))
                return;
            ZakonczUczenie(); // czyści poprzednie uczenie i jego wynik
            // Sent to the monitor as a single byte, 0 or 1.
            SygnalizacjaTFT = (SygnalizacjaTFTCheckBox.IsChecked == true) ? 1 : 0;
            // Both buttons use this handler. In update mode the listener keeps the ID already
            // stored for the detected monitor instead of generating a new one.
            AktualizacjaTFTAktywne = (sender == AktualizujTFTButton);
            WuczanieTFTAktywne = true;
            UczenieLabel.Content = "Trwa wyszukiwanie monitora TFT nr " + nrWczytywanego;
        }
        private void ZatrzymajUczenieButton_Click(object sender, RoutedEventArgs e)
        {
            ZakonczUczenie();
        }
        /// <summary>
        /// Non-numeric text, values outside min..max and blank names are rejected. On success the
        /// number and name are stored for the run in progress. They stay in use until the next
        /// successful check, including when the result arrives several ticks later.
        /// </summary>
        bool SprawdzDane(string nr, string nazwa, int min, int max)
        {
            if (!int.TryParse(nr, out int numer) || (numer < min) || (numer > max))
            {
                myMessageBox_Show("Numer musi być liczbą od " + min + " do " + max + ".", "Błędny numer");
                return false;
            }
            if (string.IsNullOrWhiteSpace(nazwa))
            {
                myMessageBox_Show("Podaj nazwę urządzenia.", "Brak nazwy");
                return false;
            }
            nrWczytywanego = numer;
            nazwaWczytywanego = nazwa;
            return true;
        }
        void ZakonczUczenie()
        {
            WuczaniePilotaAktywne = false;
            WuczanieTFTAktywne = false;
            AktualizacjaTFTAktywne = false;
            KomunikacjaZ_TFT_wToku = false;
            BladWuczaniaPilota = false;
            OdczytanoNowegoPilota = false;
            OdczytaneNadaneId = null;
            // The reference is cleared before Close, so the timer cannot reuse a window that is
            // being closed.
            InfoWindow okno = InfoWindowSafe;
            InfoWindowSafe = null;
            if (okno != null)
                okno.Close();
            UczenieLabel.Content = string.Empty;
        }
        /// <summary>
        /// Removes any entry with the same number and any entry with the same ID, so both stay
        /// unique in the file. lastPacketTime is set to now so the new device does not trip
        /// MainWindow's 25-hour missing-signal alarm straight away.
        /// </summary>
        void ZapiszWczytanegoUzytkownika(byte[] id)
        {
            uzytkownicyReaderWriter.Read(usersFile, out List<Uzytkownik> lista);
            lista.RemoveAll(x => x.NrUzytkownika == nrWczytywanego);
            int index = Uzytkownik.FindIdInList(id, lista);
            if (index != -1)
                lista.RemoveAt(index);
            lista.Add(new Uzytkownik()
            {
                NrUzytkownika = nrWczytywanego,
                NazwaUzytkownika = nazwaWczytywanego,
                ID = id,
                lastPacketTime = DateTime.Now
            });
            uzytkownicyReaderWriter.Write(usersFile, lista);
        }
        #endregion

        #region DataGrid
        public void DataGrids_Refresh()
        {
            // Pilots (up to 1000) and monitors (above 1000) live in one users file and are only
            // split for display.
            uzytkownicyReaderWriter.Read(usersFile, out List<Uzytkownik> lista);
            PilociDataGrid.ItemsSource = null;
            PilociDataGrid.ItemsSource = lista.Where(x => x.NrUzytkownika <= 1000).OrderBy(x => x.NrUzytkownika).ToList();
            TFTDataGrid.ItemsSource = null;
            TFTDataGrid.ItemsSource = lista.Where(x => x.NrUzytkownika > 1000).OrderBy(x => x.NrUzytkownika).ToList();
        }
        private void UsunButton_Click(object sender, RoutedEventArgs e)
        {
            DataGrid grid = (sender == UsunPilotaButton) ? PilociDataGrid : TFTDataGrid;
            Uzytkownik wybrany = grid.SelectedItem as Uzytkownik;
            if (wybrany == null)
                return;
            uzytkownicyReaderWriter.Read(usersFile, out List<Uzytkownik> lista);
            // Deletes by number, so every entry with that number is removed from the freshly read
            // file, not only the selected object.
            lista.RemoveAll(x => x.NrUzytkownika == wybrany.NrUzytkownika);
            uzytkownicyReaderWriter.Write(usersFile, lista);
            DataGrids_Refresh();
        }
        #endregion

        #region Ustawienia
        void Ustawienia_Wczytaj()
        {
            KonfiguracjaAplikacji.ReadSettingsFromFile(appConfigFile, out KonfiguracjaAplikacji k, konfiguracjaReaderWriter);
            Status1TextBox.Text = k.Status_Klawisz_1;
            Status2TextBox.Text = k.Status_Klawisz_2;
            Status3TextBox.Text = k.Status_Klawisz_3;
            Status4TextBox.Text = k.Status_Klawisz_4;
            Status5TextBox.Text = k.Status_Klawisz_5;
            Status6TextBox.Text = k.Status_Klawisz_6;
            Status7TextBox.Text = k.Status_Klawisz_7;
            Status8TextBox.Text = k.Status_Klawisz_8;
            CzestotliwoscComboBox.SelectedIndex = k.CzestotliwoscSystemu;
        }
        private void ZapiszUstawieniaButton_Click(object sender, RoutedEventArgs e)
        {
            KonfiguracjaAplikacji.ReadSettingsFromFile(appConfigFile, out KonfiguracjaAplikacji k, konfiguracjaReaderWriter);
            k.Status_Klawisz_1 = Status1TextBox.Text;
            k.Status_Klawisz_2 = Status2TextBox.Text;
            k.Status_Klawisz_3 = Status3TextBox.Text;
            k.Status_Klawisz_4 = Status4TextBox.Text;
            k.Status_Klawisz_5 = Status5TextBox.Text;
            k.Status_Klawisz_6 = Status6TextBox.Text;
            k.Status_Klawisz_7 = Status7TextBox.Text;
            k.Status_Klawisz_8 = Status8TextBox.Text;
            // SelectedIndex is -1 when nothing is selected, so it is clamped to 0. The listener
            // sends this value to the module on connect and puts it into the low two bits of every
            // new ID.
            k.CzestotliwoscSystemu = Math.Max(0, CzestotliwoscComboBox.SelectedIndex);
            KonfiguracjaAplikacji.WriteSettingsToFile(appConfigFile, k, konfiguracjaReaderWriter);
            myMessageBox_Show("Ustawienia zostały zapisane.", "Ustawienia");
        }
        private void ZapiszHasloButton_Click(object sender, RoutedEventArgs e)
        {
            if (NoweHasloPasswordBox.Password != PowtorzHasloPasswordBox.Password)
            {
                myMessageBox_Show("Podane hasła różnią się. Hasło nie zostało zmienione.", "Nowe hasło");
                return;
            }
            KonfiguracjaAplikacji.ReadSettingsFromFile(appConfigFile, out KonfiguracjaAplikacji k, konfiguracjaReaderWriter);
            // Two empty boxes match and store an empty password, which MainWindow treats the same
            // as having none.
            k.Password = NoweHasloPasswordBox.Password;
            KonfiguracjaAplikacji.WriteSettingsToFile(appConfigFile, k, konfiguracjaReaderWriter);
            NoweHasloPasswordBox.Password = string.Empty;
            PowtorzHasloPasswordBox.Password = string.Empty;
            myMessageBox_Show("Hasło zostało zmienione.", "Nowe hasło");
        }
        #endregion

        #region MyMessageBox
        public void myMessageBox_Show(string description, string title)
        {
            // The window stays disabled until the message box timer sees the box has finished. A
            // second call replaces the tracked box.
            this.IsEnabled = false;
            messageBoxWindow = new MyMessageBox(title, description);
            messageBoxWindow.flagaKoncaSafe = false;
            messageBoxWindow.Owner = this;
            messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            messageBoxWindow.Show();
        }
        #endregion

        #region OnMouse movements
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // okno informacyjne jest zamykane, póki jeszcze należy do tego okna
            ZakonczUczenie();
            base.OnClosing(e);
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Timer_Wczytywanie.Stop();
            Timer_MyMessageBox.Stop();
            // Set last. MainWindow polls this flag to drop its reference and re-enable itself, and
            // the listener stops touching this window once that reference is gone.
            IsClosed = true;
        }
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void MinimalizeButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).WindowState = WindowState.Minimized;
        }
        #endregion
    }
}
