/*
 * Runs the main window of a call monitor: a background thread polls a HID device, turns its
 * packets into calls, keep-alive updates and remote enrollments, and the UI thread shows, logs and
 * beeps for the resulting entries. The listener thread and the UI share the users file, using
 * listaUzytkownikowReaderWriter as the lock object. The listener reaches the UI only through
 * Dispatcher.BeginInvoke and stops once OnClosed sets IsClosed. Entries are saved into per-date
 * JSON log files by UpdateWezwanieInLogFile, loaded into listaWszystkichWezwan at start and
 * filtered into listaWezwan, which the grid shows. DispatcherTimers watch child windows for
 * closing, prune old entries, check for silent remotes and drive the alarm beeper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Windows;
using WpfStyle;
using System.Threading;
using System.Windows.Threading;
using UrzadzenieHID;
using Przywolywacz.Models;
using Przywolywacz.Properties;

namespace Przywolywacz
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Root folder for the logs folder, users file and config file; the constructor creates it
        /// if it is absent.
        /// </summary>
        public static string filesFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Proxima");
        bool isClosed;
        /// <summary>
        /// Read by the listener thread on every loop check and set on the UI thread in OnClosed, so
        /// both accessors go through IsClosedLock.
        /// </summary>
        public bool IsClosed
        {
            get { lock (IsClosedLock) { return isClosed; } }
            set { lock (IsClosedLock) { isClosed = value; } }
        }
        private object IsClosedLock = new object();

        /// <summary>
        /// Vendor and product IDs passed to HumanInterfaceDevice each time the listener thread
        /// creates its device object.
        /// </summary>
        public const int VendorID = 0x04d8;
        public const int ProductID = 0x55AB;
        public const string logsFolderNameConst = @"logs";
        public const string usersFileConst = @"uzytkownicy.cfg";
        public const string appConfigFileConst = @"config.cfg";
        /// <summary>
        /// Full paths, built in the constructor from filesFolder and the constants above; every
        /// read and write of logs, users and config goes through them.
        /// </summary>
        public string logsFolderName;
        public string usersFile;
        public string appConfigFile;
        SoundPlayer soundPlayer;
        /// <summary>
        /// Entries currently shown in WezwaniaDataGrid, newest first; grid SelectedIndex values
        /// index straight into this list, so its order must match the grid's.
        /// </summary>
        public List<Wezwanie> listaWezwan;
        /// <summary>
        /// Every entry loaded from the two log files at start, plus every entry added since;
        /// WyswietlOstatnie rebuilds listaWezwan from it, and RemoveOldWezwanie prunes only the
        /// displayed list, never this one.
        /// </summary>
        public List<Wezwanie> listaWszystkichWezwan;
        /// <summary>
        /// Reassigned by both threads on each read of the users file; every read and write of that
        /// file happens under a lock on listaUzytkownikowReaderWriter.
        /// </summary>
        public List<Uzytkownik> listaUzytkownikow;
        /// <summary>
        /// The users reader/writer is also handed to the admin and system state windows, so they
        /// share the instance the lock is taken on.
        /// </summary>
        JsonReaderWriter<List<Wezwanie>> listaWezwanReaderWriter = new JsonReaderWriter<List<Wezwanie>>();
        JsonReaderWriter<List<Uzytkownik>> listaUzytkownikowReaderWriter = new JsonReaderWriter<List<Uzytkownik>>();
        JsonReaderWriter<KonfiguracjaAplikacji> konfiguracjaReaderWriter = new JsonReaderWriter<KonfiguracjaAplikacji>();

        /// <summary>
        /// Each child-window timer checks its window every 500 ms and clears the reference once the
        /// window reports it has closed, which lets the matching button create a fresh window.
        /// </summary>
        DispatcherTimer Timer_SystemBeeper;
        DispatcherTimer Timer_MyMessageBox;
        DispatcherTimer Timer_MyDialogBox;
        DispatcherTimer Timer_AdministracjaWindow;
        DispatcherTimer Timer_HistoriaWindow;
        DispatcherTimer Timer_UpdateHistory;
        DispatcherTimer Timer_StanSystemuWindow;
        DispatcherTimer Timer_PasswordWindow;
        /// <summary>
        /// Non-null while the matching child window is open; the Click handlers restore an existing
        /// window instead of opening a second one.
        /// </summary>
        MyMessageBox messageBoxWindow;
        MyDialogBox dialogBoxWindow;
        AdministracjaWindow administracjaWindow;
        HistoriaWindow historiaWindow;
        StanSystemuWindow stanSystemuWindow;
        PasswordWindow passwordWindow;

        /// <summary>
        /// Set at the end of the constructor; HistoriaComboBox_SelectionChanged ignores events
        /// raised before then.
        /// </summary>
        bool windowIsInitialized = false;
        /// <summary>
        /// Cycles through 0 to 10 in IRQ_Timer_SystemBeeper to pattern the beeps.
        /// </summary>
        int Timer_SystemBeeper_Counter = 0;
        /// <summary>
        /// Row index that WezwaniaDataGrid_SelectionChanged restores while refreshingDataGrid is
        /// true, so that a grid rebuild keeps the user's selection.
        /// </summary>
        int previousSelectedIndexDataGrid = -1;
        bool refreshingDataGrid = false;

        /// <summary>
        /// Runs SluchajPuszki for the life of the window and ends once IsClosed turns true.
        /// </summary>
        Thread nasluchiwaczThread;

        /// <summary>
        /// Creates the folder, stamps the start time, logs a start entry, loads recent entries,
        /// prepares the beep, and only then starts the timers and the listener thread.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            logsFolderName = System.IO.Path.Combine(filesFolder, logsFolderNameConst);
            usersFile = System.IO.Path.Combine(filesFolder, usersFileConst);
            appConfigFile = System.IO.Path.Combine(filesFolder, appConfigFileConst);
            // The folder must exist before any JsonReaderWriter write below.
            if (!System.IO.Directory.Exists(filesFolder))
                System.IO.Directory.CreateDirectory(filesFolder);
            listaWezwan = new List<Wezwanie>();
            listaWszystkichWezwan = new List<Wezwanie>();
            listaUzytkownikow = new List<Uzytkownik>();
            // Binds the grid to the still-empty listaWezwan and clears the description area before
            // anything is loaded.
            WezwaniaDataGrid_Initialize();
            ReadSettingsFromFile();

            KonfiguracjaAplikacji konfiguracja;
            // The start time saved here is compared with the previous shutdown time by
            // KontrolujCzyDzialajaPiloty.
            konfiguracjaReaderWriter.Read(appConfigFile, out konfiguracja);
            konfiguracja.CzasWlaczeniaProgramu = DateTime.Now;
            konfiguracjaReaderWriter.Write(appConfigFile, konfiguracja);

            //write log file
            List<Wezwanie> historiaWezwanWlaczenia;
            // Appends a start entry to the log file for the current date; it is marked accepted
            // and described, so it neither beeps nor opens the description box.
            // WczytajAktualnaListeWezwan then reads the file again, so the entry is shown.
            listaWezwanReaderWriter.Read(LogFile.GetFileNameFromDateTime(DateTime.Now, logsFolderName), out historiaWezwanWlaczenia);
            Wezwanie wezwanieMonitora = new Wezwanie(DateTime.Now.AddMilliseconds(-1), 0, "Monitor wezwań został włączony", "Monitor Wezwań");
            wezwanieMonitora.WezwanieZostaloZaakceptowane = true;
            wezwanieMonitora.OpisWezwaniaZostalWpisany = true;
            historiaWezwanWlaczenia.Add(wezwanieMonitora);
            listaWezwanReaderWriter.Write(LogFile.GetFileNameFromDateTime(DateTime.Now, logsFolderName), historiaWezwanWlaczenia);

            //read current log file
            WczytajAktualnaListeWezwan();

            //set sounds
            try
            {
                // Falls back to an empty SoundPlayer when the beep resource can't be loaded; the
                // beeper's Play call is wrapped in a try/catch.
                soundPlayer = new SoundPlayer(Properties.Resources.beep);
            }
            catch
            {
                soundPlayer = new SoundPlayer();
            }

            // Every 30 s, prunes entries outside the chosen time range and checks for silent
            // remotes.
            Timer_UpdateHistory = new DispatcherTimer();
            Timer_UpdateHistory.Tick += new EventHandler(IRQ_Timer_UpdateHistory);
            Timer_UpdateHistory.Interval = new TimeSpan(0, 0, 30);

            Timer_SystemBeeper = new DispatcherTimer();
            Timer_SystemBeeper.Tick += new EventHandler(IRQ_Timer_SystemBeeper);
            // 300 ms ticks set the beep rhythm together with Timer_SystemBeeper_Counter.
            Timer_SystemBeeper.Interval = new TimeSpan(0, 0, 0, 0, 300);

            Timer_MyMessageBox = new DispatcherTimer();
            Timer_MyMessageBox.Tick += new EventHandler(IRQ_Timer_MyMessageBox);
            Timer_MyMessageBox.Interval = new TimeSpan(0, 0, 0, 0, 500);

            Timer_MyDialogBox = new DispatcherTimer();
            Timer_MyDialogBox.Tick += new EventHandler(IRQ_Timer_MyDialogBox);
            Timer_MyDialogBox.Interval = new TimeSpan(0, 0, 0, 0, 500);

            Timer_AdministracjaWindow = new DispatcherTimer();
            Timer_AdministracjaWindow.Tick += new EventHandler(IRQ_Timer_AdministracjaWindow);
            Timer_AdministracjaWindow.Interval = new TimeSpan(0, 0, 0, 0, 500);

            Timer_HistoriaWindow = new DispatcherTimer();
            Timer_HistoriaWindow.Tick += new EventHandler(IRQ_Timer_HistoriaWindow);
            Timer_HistoriaWindow.Interval = new TimeSpan(0, 0, 0, 0, 500);

            Timer_StanSystemuWindow = new DispatcherTimer();
            Timer_StanSystemuWindow.Tick += new EventHandler(IRQ_Timer_StanSystemuWindow);
            Timer_StanSystemuWindow.Interval = new TimeSpan(0, 0, 0, 0, 500);

            Timer_PasswordWindow = new DispatcherTimer();
            Timer_PasswordWindow.Tick += new EventHandler(IRQ_Timer_PasswordWindow);
            Timer_PasswordWindow.Interval = new TimeSpan(0, 0, 0, 0, 500);

            // The timers start only after the lists they read are loaded.
            Timer_SystemBeeper.Start();
            Timer_MyMessageBox.Start();
            Timer_MyDialogBox.Start();
            Timer_AdministracjaWindow.Start();
            Timer_HistoriaWindow.Start();
            Timer_UpdateHistory.Start();
            Timer_StanSystemuWindow.Start();
            Timer_PasswordWindow.Start();

            // Set before the listener starts, so combo-box changes are handled from here on.
            windowIsInitialized = true;
            // Background listener for the HID device; it makes every UI change through
            // Dispatcher.BeginInvoke.
            nasluchiwaczThread = new Thread(new ThreadStart(SluchajPuszki));
            nasluchiwaczThread.Start();
        }
        #region Timery
        /// <summary>
        /// Each tick advances the counter from 1 up to 10 and then back to 0. While any shown row
        /// is unaccepted, ticks with counter 0, 1 and 2 play the beep. That gives three beeps and
        /// eight silent ticks, an 11-tick cycle of 3.3 s. Selecting a row accepts it, so the
        /// beeping stops once no unaccepted rows remain.
        /// </summary>
        void IRQ_Timer_SystemBeeper(Object sender, EventArgs e)
        {
            Timer_SystemBeeper_Counter++;
            if (Timer_SystemBeeper_Counter > 10)
                Timer_SystemBeeper_Counter = 0;

            // Checks the grid's ItemsSource, which WezwaniaDataGrid_Refresh sets to listaWezwan,
            // so only displayed entries can trigger the alarm.
            if ((((List<Wezwanie>)WezwaniaDataGrid.ItemsSource).FindIndex(x => x.WezwanieZostaloZaakceptowane == false) != -1))
            {
                if ((Timer_SystemBeeper_Counter == 0) || (Timer_SystemBeeper_Counter == 1) || (Timer_SystemBeeper_Counter == 2))
                {
                    // Playback is queued on the dispatcher rather than run inline, and any
                    // playback error is swallowed.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            soundPlayer.Play();
                        }
                        catch
                        { }
                    }));
                }
            }
        }
    void IRQ_Timer_UpdateHistory(Object sender, EventArgs e)
{
    RemoveOldWezwanie();
    KontrolujCzyDzialajaPiloty();
}
/// <summary>
/// Re-enables the main window, which myDialogBox_Show disabled, once the dialog sets
/// flagaKoncaSafe, and then drops the reference.
/// </summary>
void IRQ_Timer_MyDialogBox(Object sender, EventArgs e)
{
    if (dialogBoxWindow != null)
    {
        if (dialogBoxWindow.flagaKoncaSafe == true)
        {
            this.IsEnabled = true;

            if (dialogBoxWindow.rezultat == MyDialogBox.WcisnietyPrzycisk.OK)
            { }

            dialogBoxWindow = null;
        }
    }
}
/// <summary>
/// Same pattern as the dialog timer: re-enables the main window, disabled by myMessageBox_Show,
/// once flagaKoncaSafe is set.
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
/// <summary>
/// While the admin window is open, reloads the users file into listaUzytkownikow on every tick, so
/// edits made there reach this window; a failed read is ignored until the next tick.
/// </summary>
void IRQ_Timer_AdministracjaWindow(Object sender, EventArgs e)
{
    if (administracjaWindow != null)
    {
        try
        {
            ReadSettingsFromFile();
        }
        catch
        { }

        // Once the admin window reports it has closed, the main window is enabled and the
        // reference is cleared.
        if (administracjaWindow.IsClosed == true)
        {
            this.IsEnabled = true;
            administracjaWindow = null;
        }
    }
}
/// <summary>
/// Only drops the reference; the history window never disables the main window.
/// </summary>
void IRQ_Timer_HistoriaWindow(Object sender, EventArgs e)
{
    if (historiaWindow != null)
    {
        if (historiaWindow.IsClosed == true)
        {
            historiaWindow = null;
        }
    }
}
void IRQ_Timer_StanSystemuWindow(Object sender, EventArgs e)
{
    if (stanSystemuWindow != null)
    {
        if (stanSystemuWindow.IsClosed == true)
        {
            stanSystemuWindow = null;
        }
    }
}
/// <summary>
/// Acts once the password window closes. If the user confirmed, the admin window opens when the
/// entered password matches the stored one, when no password is stored, or when a reset was
/// requested. A reset first clears the stored password and saves the config.
/// </summary>
void IRQ_Timer_PasswordWindow(Object sender, EventArgs e)
{
    if (passwordWindow != null)
    {
        if (passwordWindow.IsClosed == true)
        {
            if (passwordWindow.Zatweirdzone == true)
            {
                KonfiguracjaAplikacji k;
                // The config is read again here, so a password changed while the password window
                // was open is the one used.
                KonfiguracjaAplikacji.ReadSettingsFromFile(appConfigFile, out k, konfiguracjaReaderWriter);

                if (passwordWindow.WprowadzoneHaslo == k.Password || k.Password == null || k.Password==string.Empty || passwordWindow.ResetHasla == true)
                {
                    if (passwordWindow.ResetHasla == true)
                    {
                        k.Password = null;
                        KonfiguracjaAplikacji.WriteSettingsToFile(appConfigFile, k, konfiguracjaReaderWriter);
                    }
                    // Same setup as in AdministracjaSystemuButton_Click; DataGrids_Refresh runs
                    // after Show.
                    administracjaWindow = new AdministracjaWindow(listaUzytkownikowReaderWriter, konfiguracjaReaderWriter);
                    administracjaWindow.IsClosed = false;
                    administracjaWindow.Owner = this;
                    administracjaWindow.Top = this.Top + 30;
                    administracjaWindow.Left = this.Left + 30;
                    administracjaWindow.Show();
                    administracjaWindow.DataGrids_Refresh();
                }
            }

            // Cleared in every outcome, so a failed attempt needs a new button click.
            passwordWindow = null;
        }
    }
}
/// <summary>
/// Raises a "no signal" call for each remote numbered up to 1000 whose last packet is over 25 hours
/// old, at most once every 2 hours per remote. Example: last packet 26 h ago and last alarm 3 h ago
/// raise the call and set lastAlarmTime to now, so the next 30 s tick skips that remote.
/// </summary>
void KontrolujCzyDzialajaPiloty()
{
    KonfiguracjaAplikacji konfigApki;
    konfiguracjaReaderWriter.Read(appConfigFile, out konfigApki);

    // Skipped for the first 15 hours after a start that followed more than 12 hours of downtime.
    // Example: stopped 20 h before this start and started 5 h ago gives 20 > 12 and 5 < 15, so the
    // method returns.
    if ((konfigApki.CzasWlaczeniaProgramu - konfigApki.CzasWylaczeniaProgramu) > TimeSpan.FromHours(12))
    {
        if ((DateTime.Now - konfigApki.CzasWlaczeniaProgramu) < TimeSpan.FromHours(15))
        {
            return;
        }
    }

    //odczyt, zmiana i zapis listy użytkowników pod tą samą blokadą co w wątku nasłuchu
    lock (listaUzytkownikowReaderWriter)
    {
        // Reading fresh from the file picks up packet times written by the listener thread. The
        // lastAlarmTime changes are saved in the same locked section, so neither thread's update
        // is lost between the read and the write.
        listaUzytkownikowReaderWriter.Read(usersFile, out listaUzytkownikow);
        foreach (Uzytkownik uzytkownik in listaUzytkownikow)
        {
            if (uzytkownik.NrUzytkownika <= 1000)
            {
                if (uzytkownik.lastPacketTime < DateTime.Now.AddMinutes(-25*60))
                {
                    if (uzytkownik.lastAlarmTime < DateTime.Now.AddMinutes(-120))
                    {
                        // Queued to the UI thread with key 0, so the entry stays unaccepted and
                        // starts the beeper.
                        Delegate_NewWezwanie(uzytkownik.NazwaUzytkownika, uzytkownik.NrUzytkownika, "Brak sygnału!", 0);
                        uzytkownik.lastAlarmTime = DateTime.Now.AddMilliseconds(1);
                    }
                }
            }
        }
        listaUzytkownikowReaderWriter.Write(usersFile, listaUzytkownikow);
    }
}
#endregion
#region Okno Ustawień
/// <summary>
/// Reads the config through KonfiguracjaAplikacji.ReadSettingsFromFile, then reloads
/// listaUzytkownikow from the users file under the shared lock.
/// </summary>
void ReadSettingsFromFile()
{
    KonfiguracjaAplikacji.ReadSettingsFromFile(appConfigFile, out KonfiguracjaAplikacji k, konfiguracjaReaderWriter);
    lock (listaUzytkownikowReaderWriter)
        listaUzytkownikowReaderWriter.Read(usersFile, out listaUzytkownikow);
}
#endregion
/// <summary>
/// Shows the selected entry's description. Editing is enabled only for an entry whose description
/// has not yet been saved. With an empty list or no selection, the text is cleared and the area is
/// disabled.
/// </summary>
void AktualizujOpisWezwania()
{
    if ((listaWezwan.Count == 0) || (WezwaniaDataGrid.SelectedIndex == -1))
    {
        OpisWezwaniaGrid_Disable();
        WezwanieInfoTextBox.Text = string.Empty;
    }
    else
    {
        // SelectedIndex indexes listaWezwan directly, which relies on the grid showing that list
        // in the same order.
        if (listaWezwan.ElementAt(WezwaniaDataGrid.SelectedIndex).OpisWezwaniaZostalWpisany == true)
        {
            OpisWezwaniaGrid_Disable();
            WezwanieInfoTextBox.Text = listaWezwan.ElementAt(WezwaniaDataGrid.SelectedIndex).OpisWezwania;
        }
        else
        {
            OpisWezwaniaGrid_Enable();
            WezwanieInfoTextBox.Text = listaWezwan.ElementAt(WezwaniaDataGrid.SelectedIndex).OpisWezwania;
        }
    }
}
#region Obsługa historii wezwań
/// <summary>
/// Copies wszystkie in reverse, keeping all entries or only those of Rodzaj Wezwanie or Przywolanie
/// according to filtr, then clears the selection, sorts newest first and rebinds the grid.
/// </summary>
public void PrzefiltrujHistorie(FiltrHistorii filtr, List<Wezwanie> wszystkie, out List<Wezwanie> wybrane)
{
    // When called with out listaWezwan, as WyswietlOstatnie does, this assignment already replaces
    // the field, so the Clear calls and the sort below act on the new list.
    wybrane = new List<Wezwanie>();
    switch (filtr)
    {
        case FiltrHistorii.Wszystkie:
            listaWezwan.Clear();
            for (int i = wszystkie.Count-1; i >=0 ; i--)
                wybrane.Add(wszystkie.ElementAt(i));
            break;
        case FiltrHistorii.Wezwania:
            listaWezwan.Clear();
            for (int i = wszystkie.Count-1; i >=0; i--)
                if(wszystkie.ElementAt(i).Rodzaj==RodzajWpisu.Wezwanie)
                    wybrane.Add(wszystkie.ElementAt(i));
            break;
        case FiltrHistorii.Przywolania:
            listaWezwan.Clear();
            for (int i = wszystkie.Count - 1; i >= 0; i--)
                if (wszystkie.ElementAt(i).Rodzaj == RodzajWpisu.Przywolanie)
                    wybrane.Add(wszystkie.ElementAt(i));
            break;
    }
    // The selection is cleared before rebinding, so an old index can't point into the rebuilt
    // list.
    WezwaniaDataGrid.SelectedIndex = -1;
    AktualizujOpisWezwania();

    // Sorting by Data descending puts the newest entry at row 0, which AddWezwanie relies on when
    // it scrolls to Items[0].
    listaWezwan = listaWezwan.OrderByDescending(x => x.Data).ToList();
    WezwaniaDataGrid_Refresh();
}
/// <summary>
/// Writes one entry into the log file chosen by the entry's own date. An entry in the file matching
/// on Data, NrUzytkownia, Rodzaj and Status is replaced; otherwise the new entry is appended and
/// the file's list is re-sorted newest first.
/// </summary>
public void UpdateWezwanieInLogFile(Wezwanie wezwanie)
{
    //odczyt pliku logów
    string plikZLogami = LogFile.GetFileNameFromDateTime(wezwanie.Data, logsFolderName);
    // Creates the logs folder before the read and write when it is missing.
    if (!System.IO.Directory.Exists(logsFolderName))
        System.IO.Directory.CreateDirectory(logsFolderName);

    List<Wezwanie> wezwaniaZaMiesiac;
    listaWezwanReaderWriter.Read(plikZLogami, out wezwaniaZaMiesiac);

    //odczyt i modyfikacja listyWezwan
    int index = wezwaniaZaMiesiac.FindIndex(x => x.Data == wezwanie.Data && x.NrUzytkownia == wezwanie.NrUzytkownia && x.Rodzaj == wezwanie.Rodzaj && x.Status==wezwanie.Status);
    if (index == -1)
    {
        wezwaniaZaMiesiac.Add(wezwanie);
        wezwaniaZaMiesiac = wezwaniaZaMiesiac.OrderByDescending(x => x.Data).ToList();
    }
    else
    {
        wezwaniaZaMiesiac[index] = wezwanie;
    }
    
    //zapisz plik ze zmienionymi wezwaniami
    listaWezwanReaderWriter.Write(plikZLogami, wezwaniaZaMiesiac);
}
#endregion
/// <summary>
/// Locks the description area and greys its text to RGB 180,180,180; OpisWezwaniaGrid_Enable
/// restores white.
/// </summary>
private void OpisWezwaniaGrid_Disable()
{
    OpisWezwaniaGrid.IsEnabled = false;
    WezwanieInfoTextBox.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(180, 180, 180));
}
private void OpisWezwaniaGrid_Enable()
{
    OpisWezwaniaGrid.IsEnabled = true;
    WezwanieInfoTextBox.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
}
/// <summary>
/// Saves the typed description into the selected entry, marks it as written so it becomes
/// read-only, and saves it to its log file. This needs a selected row: with SelectedIndex at -1,
/// ElementAt throws.
/// </summary>
private void ZapiszOpisButton_Click(object sender, RoutedEventArgs e)
{
    listaWezwan.ElementAt(WezwaniaDataGrid.SelectedIndex).OpisWezwania = WezwanieInfoTextBox.Text;
    listaWezwan.ElementAt(WezwaniaDataGrid.SelectedIndex).OpisWezwaniaZostalWpisany = true;
    UpdateWezwanieInLogFile(listaWezwan.ElementAt(WezwaniaDataGrid.SelectedIndex));
    AktualizujOpisWezwania();
}
#region Filtry zdarzeń
private void FiltrHistoriiComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
{
    // The null check covers selection events raised before the constructor creates the lists.
    if (listaWezwan == null || listaWszystkichWezwan == null)
        return;

    WyswietlOstatnie();
}
private void HistoriaComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
{
    if (!windowIsInitialized)
        return;

    WyswietlOstatnie();
}
#endregion
/// <summary>
/// Fills listaWszystkichWezwan from the log file for the current date and from the one for a date a
/// month earlier, then shows the entries within the chosen range.
/// </summary>
void WczytajAktualnaListeWezwan()
{
    List<Wezwanie> zLogów;
    listaWezwanReaderWriter.Read(LogFile.GetFileNameFromDateTime(DateTime.Now, logsFolderName), out zLogów);
    List<Wezwanie> zLogówPoprzedniegoMiesiąca;
    listaWezwanReaderWriter.Read(LogFile.GetFileNameFromDateTime(DateTime.Now.AddMonths(-1), logsFolderName), out zLogówPoprzedniegoMiesiąca);

    foreach (Wezwanie log in zLogów)
        listaWszystkichWezwan.Add(log);
    foreach (Wezwanie log in zLogówPoprzedniegoMiesiąca)
        listaWszystkichWezwan.Add(log);

    WyswietlOstatnie();
}
/// <summary>
/// Logs and shows a new entry unless an equal one was added recently. An existing entry with the
/// same user number, key and status, dated no earlier than one minute before the new one, blocks
/// it. Example: an existing entry at 10:00:00 blocks a new one at 10:00:40 but not one at 10:01:30.
/// refreshingDataGrid stays true for the whole update, including the early return, so grid rebuilds
/// are not taken as user selections that would accept entries.
/// </summary>
public void AddWezwanie(Wezwanie noweWezwanie)
{
    try
    {
        refreshingDataGrid = true;

        //jeżeli druga próba próbuje dodać wezwanie to rejestruj ale nie pokazuj graficznie
        if (listaWszystkichWezwan.FindIndex(x => x.NrUzytkownia == noweWezwanie.NrUzytkownia && x.Klawisz == noweWezwanie.Klawisz && x.Status == noweWezwanie.Status && x.Data >= noweWezwanie.Data.AddMinutes(-1)) != -1)
            return;

        //write log file
        UpdateWezwanieInLogFile(noweWezwanie);

        //display
        listaWezwan.Add(noweWezwanie);
        // Added to both lists: listaWezwan for display, and listaWszystkichWezwan so the duplicate
        // check and later re-filtering see it.
        listaWszystkichWezwan.Add(noweWezwanie);
        listaWezwan = listaWezwan.OrderByDescending(x => x.Data).ToList();
        // The new entry lands at row 0, so the old selection moves down one row; with no selection
        // (-1), the saved index becomes 0.
        previousSelectedIndexDataGrid = WezwaniaDataGrid.SelectedIndex + 1;
        WezwaniaDataGrid_Refresh();

        //try to scroll to the most recent event
        WezwaniaDataGrid.ScrollIntoView(WezwaniaDataGrid.Items[0]);
        WezwaniaDataGrid.UpdateLayout();
    }
    finally
    {
        refreshingDataGrid = false;
    }
}
/// <summary>
/// Removes one entry from the display only; the log file and listaWszystkichWezwan keep it. The old
/// selection index is restored, unless it now lies past the end of the list.
/// </summary>
public void RemoveWezwanie(Wezwanie noweWezwanie)
{
    refreshingDataGrid = true;

    //display
    previousSelectedIndexDataGrid = WezwaniaDataGrid.SelectedIndex;
    listaWezwan.Remove(noweWezwanie);
    listaWezwan = listaWezwan.OrderByDescending(x => x.Data).ToList();
    WezwaniaDataGrid_Refresh();

    refreshingDataGrid = false;
}
/// <summary>
/// Removes displayed entries older than the range chosen in HistoriaComboBox: 1, 7 or 30 days. An
/// index matching none of the three cases leaves the cutoff at the current time, so every older
/// entry is removed. Walking backwards keeps the indexes valid while RemoveWezwanie shrinks the
/// list.
/// </summary>
public void RemoveOldWezwanie()
{
    DateTime earliestDate = DateTime.Now;

    switch (HistoriaComboBox.SelectedIndex)
    {
        case (int)ShowLastEvents._24h:
            earliestDate = DateTime.Now.AddDays(-1);
            break;
        case (int)ShowLastEvents._7days:
            earliestDate = DateTime.Now.AddDays(-7);
            break;
        case (int)ShowLastEvents._30days:
            earliestDate = DateTime.Now.AddDays(-30);
            break;
    }

    for (int i = listaWezwan.Count - 1; i >= 0; i--)
        if (listaWezwan[i].Data < earliestDate)
            RemoveWezwanie(listaWezwan.ElementAt(i));
}
/// <summary>
/// Rebuilds the display from all loaded entries, then trims it to the chosen time range; the
/// constructor and both combo-box handlers come here.
/// </summary>
public void WyswietlOstatnie()
{
    PrzefiltrujHistorie(FiltrHistorii.Wszystkie, listaWszystkichWezwan, out listaWezwan);
    RemoveOldWezwanie();
}
#region DataGrid
void WezwaniaDataGrid_Initialize()
{
    WezwaniaDataGrid.ItemsSource = listaWezwan;
    WezwaniaDataGrid.SelectedIndex = -1;
    AktualizujOpisWezwania();
}
/// <summary>
/// Setting ItemsSource to null first forces a full rebind. listaWezwan is often a new List object,
/// and List&lt;T&gt; raises no change notifications.
/// </summary>
void WezwaniaDataGrid_Refresh()
{
    WezwaniaDataGrid.ItemsSource = null;
    WezwaniaDataGrid.ItemsSource = listaWezwan;
    WezwaniaDataGrid.Items.Refresh();
}
void WezwaniaDataGrid_Enable()
{
    WezwaniaDataGrid.IsEnabled = true;
}
void WezwaniaDataGrid_Disable()
{
    WezwaniaDataGrid.IsEnabled = false;
}
/// <summary>
/// While refreshingDataGrid is set, selection events come from grid rebuilds: the saved index is
/// restored if it is still in range, and nothing is accepted. Otherwise a user selection shows the
/// description, and the first selection of an entry marks it accepted and saves it to the log.
/// </summary>
private void WezwaniaDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
{
    if (refreshingDataGrid == true)
    {
        if (previousSelectedIndexDataGrid < listaWezwan.Count)
            WezwaniaDataGrid.SelectedIndex = previousSelectedIndexDataGrid;
        return;
    }

    if (WezwaniaDataGrid.SelectedIndex == -1)
        return;

    AktualizujOpisWezwania();

    if (listaWezwan.ElementAt(WezwaniaDataGrid.SelectedIndex).WezwanieZostaloZaakceptowane == false)
    {
        listaWezwan.ElementAt(WezwaniaDataGrid.SelectedIndex).WezwanieZostaloZaakceptowane = true;
        UpdateWezwanieInLogFile(listaWezwan.ElementAt(WezwaniaDataGrid.SelectedIndex));
    }
}
#endregion
#region MyDialogBox
/// <summary>
/// Disables the main window until IRQ_Timer_MyDialogBox sees flagaKoncaSafe. The dialog is opened
/// with Show, so disabling the owner is what blocks input in the meantime.
/// </summary>
public void myDialogBox_Show(string question, string title)
{
    this.IsEnabled = false;
    dialogBoxWindow = new MyDialogBox(title, question);
    dialogBoxWindow.flagaKoncaSafe = false;
    dialogBoxWindow.Owner = this;
    dialogBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
    dialogBoxWindow.Show();
}
#endregion
#region MyMessageBox
/// <summary>
/// Same pattern as myDialogBox_Show; IRQ_Timer_MyMessageBox re-enables the window.
/// </summary>
public void myMessageBox_Show(string description, string title)
{
    this.IsEnabled = false;
    messageBoxWindow = new MyMessageBox(title, description);
    messageBoxWindow.flagaKoncaSafe = false;
    messageBoxWindow.Owner = this;
    messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
    messageBoxWindow.Show();
}
#endregion
void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
{
    DragMove();
}
/// <summary>
/// Setting IsClosed ends the listener thread's loops at their next check. A shutdown entry then
/// goes to the log for the current date, and the shutdown time goes to the config, where the next
/// start's KontrolujCzyDzialajaPiloty compares it with the new start time.
/// </summary>
protected override void OnClosed(EventArgs e)
{
    base.OnClosed(e);
    IsClosed = true;

    //write log file
    List<Wezwanie> historiaWezwanWlaczenia;
    listaWezwanReaderWriter.Read(LogFile.GetFileNameFromDateTime(DateTime.Now, logsFolderName), out historiaWezwanWlaczenia);
    Wezwanie wezwanieMonitora = new Wezwanie(DateTime.Now.AddMilliseconds(-1), 0, "Monitor wezwań został wyłączony", "Monitor Wezwań");
    wezwanieMonitora.WezwanieZostaloZaakceptowane = true;
    wezwanieMonitora.OpisWezwaniaZostalWpisany = true;
    historiaWezwanWlaczenia.Add(wezwanieMonitora);
    listaWezwanReaderWriter.Write(LogFile.GetFileNameFromDateTime(DateTime.Now, logsFolderName), historiaWezwanWlaczenia);

    //write config file
    KonfiguracjaAplikacji konfiguracja;
    konfiguracjaReaderWriter.Read(appConfigFile, out konfiguracja);
    konfiguracja.CzasWylaczeniaProgramu = DateTime.Now;
    konfiguracjaReaderWriter.Write(appConfigFile, konfiguracja);
}
private void ExitButton_Click(object sender, System.Windows.RoutedEventArgs e)
{
    this.Close();
}
private void MinimalizeButton_Click(object sender, System.Windows.RoutedEventArgs e)
{
    Window.GetWindow(this).WindowState = WindowState.Minimized;
}
/// <summary>
/// Restores an open admin window. Otherwise it opens the admin window directly when no password is
/// stored, or opens or restores the password window, whose result IRQ_Timer_PasswordWindow handles.
/// </summary>
private void AdministracjaSystemuButton_Click(object sender, System.Windows.RoutedEventArgs e)
{
    if (administracjaWindow != null)
    {
        administracjaWindow.WindowState = WindowState.Normal;
    }
    else
    {
        KonfiguracjaAplikacji.ReadSettingsFromFile(appConfigFile, out KonfiguracjaAplikacji k, konfiguracjaReaderWriter);

        if (k.Password == string.Empty || k.Password==null)
        {
            administracjaWindow = new AdministracjaWindow(listaUzytkownikowReaderWriter, konfiguracjaReaderWriter);
            administracjaWindow.IsClosed = false;
            administracjaWindow.Owner = this;
            administracjaWindow.Top = this.Top + 30;
            administracjaWindow.Left = this.Left + 30;
            administracjaWindow.Show();
            administracjaWindow.DataGrids_Refresh();
        }
        else
        {
            if (passwordWindow != null)
            {
                passwordWindow.WindowState = WindowState.Normal;
            }
            else
            {
                passwordWindow = new PasswordWindow();
                passwordWindow.IsClosed = false;
                passwordWindow.Owner = this;
                // The stored password is handed to the password window, but admission is decided
                // in IRQ_Timer_PasswordWindow.
                passwordWindow.Haslo = k.Password;
                passwordWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                passwordWindow.Show();
            }
        }
    }
}
/// <summary>
/// Opens one system state window or restores the existing one; it gets the shared users
/// reader/writer instance.
/// </summary>
private void SprawdzStanSystemuButton_Click(object sender, System.Windows.RoutedEventArgs e)
{
    if (stanSystemuWindow != null)
    {
        stanSystemuWindow.WindowState = WindowState.Normal;
    }
    else
    {
        stanSystemuWindow = new StanSystemuWindow(listaUzytkownikowReaderWriter);
        stanSystemuWindow.IsClosed = false;
        stanSystemuWindow.Owner = this;
        stanSystemuWindow.Top = this.Top + 30;
        stanSystemuWindow.Left = this.Left + 30;
        stanSystemuWindow.Show();
        stanSystemuWindow.UzytkownicyDataGrid_Refresh();
    }
}
/// <summary>
/// Opens one history window or restores the existing one; it does not disable the main window.
/// </summary>
private void PokazPelnaHistorieButton_Click(object sender, System.Windows.RoutedEventArgs e)
{
    if (historiaWindow != null)
    {
        historiaWindow.WindowState = WindowState.Normal;
    }
    else
    {
        historiaWindow = new HistoriaWindow(listaWezwanReaderWriter);
        historiaWindow.IsClosed = false;
        historiaWindow.Owner = this;
        historiaWindow.Top = this.Top + 30;
        historiaWindow.Left = this.Left + 30;
        historiaWindow.Show();
    }
}
/// <summary>
/// Listener thread body. The outer loop creates and connects the device, sends the setup packet,
/// then runs the inner loop until the device drops, a write fails, the idle countdown runs out, or
/// the window closes. Each inner pass may run a TFT enrollment or send the learning command, then
/// reads one packet and handles it under the users lock. Any exception ends the pass and forces a
/// reconnect.
/// </summary>
public void SluchajPuszki()
{
    // Idle countdown, reset to 10 on connect and on every received packet, and decremented on
    // passes that don't send the learning command; reaching 0 forces a reconnect.
    int awawria = 0;
    // Makes sure the learning command is sent only once per connection.
    bool btekstPrzeslany = false;
    byte[] pakiet;

    KonfiguracjaAplikacji konfigApki;
    // When set, the inner loop ends and the outer loop reconnects.
    bool wyjscieZwhiley = false;

    // Source of the random 4-byte IDs given to newly enrolled devices.
    Random rng = new Random();
    HumanInterfaceDevice device = new HumanInterfaceDevice(VendorID, ProductID, "Przywolywacz");

    while (IsClosed != true)
    {
        if (device == null)
            device = new HumanInterfaceDevice(VendorID, ProductID, "Przywolywacz");

        // One-second pause before each connection cycle.
        Thread.Sleep(1000);
        // Retries every 500 ms, setting the "not detected" state each time, until the device
        // connects or the window closes.
        while (!device.Connect())
        {
            if(IsClosed == true)
            {
                break;
            }
            Delegate_NieWykrytoPuszki_SetLabel();
            Thread.Sleep(500);
        }
        btekstPrzeslany = false;
        awawria = 10;
        wyjscieZwhiley = false;
        Delegate_WykrytoPuszke_SetLabel();

        #region Ustawienia podczas połączenia
        // The setup packet {7, 1, CzestotliwoscSystemu} is sent after each connect; a failed write
        // goes straight back to a new connection attempt.
        byte[] wiadomosc = new byte[3];
        KonfiguracjaAplikacji.ReadSettingsFromFile(appConfigFile, out konfigApki, konfiguracjaReaderWriter);
        wiadomosc[0] = 7;
        wiadomosc[1] = 1;
        wiadomosc[2] = (byte)konfigApki.CzestotliwoscSystemu;
        if (!device.Write(wiadomosc))
        {
            wyjscieZwhiley = true;
            continue;
        }
        #endregion
        while (device.IsConnected() && (wyjscieZwhiley == false) && (IsClosed != true))
        {
            try
            {
                Delegate_WykrytoPuszke_SetLabel();

                if (administracjaWindow != null)
                {
                    // TFT enrollment: polls with type-5 packets until the device answers, sends a
                    // header with the ID and the clock, then streams the data built by
                    // WygenerujDaneDlaTFT.
                    if (administracjaWindow.WuczanieTFTAktywne == true)
                    {
                        // Built before polling, so the data is ready when the device answers; this
                        // takes the users lock on its own.
                        byte[] pakietData = WygenerujDaneDlaTFT();
                        byte[] pakiet2 = new byte[64];

                        // Sends type-5 packets, reusing the last buffer, until Read succeeds, the
                        // admin window goes away, enrollment is switched off, or a write fails.
                        while (administracjaWindow.WuczanieTFTAktywne == true)
                        {
                            if (device.Read(out pakiet2) == true)
                            {
                                break;
                            }

                            if (administracjaWindow == null)
                            {
                                break;
                            }

                            if (pakiet2 == null)
                                pakiet2 = new byte[64];

                            pakiet2[0] = 5;
                            if (!device.Write(pakiet2))
                            {
                                wyjscieZwhiley = true;
                                administracjaWindow.WuczanieTFTAktywne = false;
                                break;
                            }
                        }

                        // Leaving after a cancel or a lost admin window also forces a reconnect.
                        if (administracjaWindow == null)
                        {
                            wyjscieZwhiley = true;
                            break;
                        }

                        if (administracjaWindow.WuczanieTFTAktywne == false)
                        {
                            wyjscieZwhiley = true;
                            administracjaWindow.WuczanieTFTAktywne = false;
                            break;
                        }

                        administracjaWindow.KomunikacjaZ_TFT_wToku = true;

                        KonfiguracjaAplikacji.ReadSettingsFromFile(appConfigFile, out konfigApki, konfiguracjaReaderWriter);

                        byte[] lokalneId = new byte[4];
                        // With AktualizacjaTFTAktywne and an ID already in the list, that ID is
                        // kept. Otherwise any entry with that ID is removed, the list is saved,
                        // and fresh random IDs are drawn until one is not in the list.
                        lock (listaUzytkownikowReaderWriter)
                        {
                            listaUzytkownikowReaderWriter.Read(usersFile, out listaUzytkownikow);
                            int index = Uzytkownik.FindIdInList(new byte[] { pakiet2[6], pakiet2[7], pakiet2[8], pakiet2[9] }, listaUzytkownikow); //czy moduł już ma przydzielone ID
                            if ((administracjaWindow.AktualizacjaTFTAktywne == true) && (index != -1))
                            {
                                lokalneId[0] = listaUzytkownikow[index].ID[0];
                                lokalneId[1] = listaUzytkownikow[index].ID[1];
                                lokalneId[2] = listaUzytkownikow[index].ID[2];
                                lokalneId[3] = listaUzytkownikow[index].ID[3];
                            }
                            else
                            {
                                if (index != -1)
                                    listaUzytkownikow.RemoveAt(index);
                                listaUzytkownikowReaderWriter.Write(usersFile, listaUzytkownikow);
                                do
                                {
                                    rng.NextBytes(lokalneId);
                                }
                                while (Uzytkownik.FindIdInList(lokalneId, listaUzytkownikow) != -1);
                            }
                        }

                        // The low two bits of the fourth ID byte carry CzestotliwoscSystemu: for
                        // example 0xB7 & 0xFC = 0xB4, then 0xB4 | 2 = 0xB6.
                        lokalneId[3] = (byte)(lokalneId[3] & 0xFC);
                        lokalneId[3] = (byte)(lokalneId[3] | konfigApki.CzestotliwoscSystemu);

                        // Type-6 header: the ID in bytes 6–9, SygnalizacjaTFT in byte 10, and the
                        // local time in bytes 11–16 as hour, minute, second, year minus 2000,
                        // month and day; the other bytes keep the reply's values.
                        pakiet2[0] = 6;
                        pakiet2[6] = lokalneId[0];
                        pakiet2[7] = lokalneId[1];
                        pakiet2[8] = lokalneId[2];
                        pakiet2[9] = lokalneId[3];

                        pakiet2[10] = (byte)administracjaWindow.SygnalizacjaTFT;

                        pakiet2[11] = (byte)DateTime.Now.Hour;
                        pakiet2[12] = (byte)DateTime.Now.Minute;
                        pakiet2[13] = (byte)DateTime.Now.Second;
                        pakiet2[14] = (byte)(DateTime.Now.Year - 2000);
                        pakiet2[15] = (byte)DateTime.Now.Month;
                        pakiet2[16] = (byte)DateTime.Now.Day;

                        // A failed write of the header, or a missing reply to it, marks the
                        // enrollment failed and ends the connection.
                        if (!device.Write(pakiet2))
                        {
                            administracjaWindow.BladWuczaniaPilota = true;
                            wyjscieZwhiley = true;
                            administracjaWindow.WuczanieTFTAktywne = false;
                            break;
                        }
                        if (!device.Read(out pakiet2))
                        {
                            administracjaWindow.BladWuczaniaPilota = true;
                            wyjscieZwhiley = true;
                            administracjaWindow.WuczanieTFTAktywne = false;
                            break;
                        }

                        #region Przesyłka danych dla TFT
                        // Streams 337 blocks of 48 bytes, 16176 bytes in all, the whole
                        // WygenerujDaneDlaTFT buffer. Each block gets up to 3 tries and counts as
                        // delivered when the reply's first byte is 6; a block failing all tries
                        // sets BladWuczaniaPilota and stops the stream.
                        for (int i = 0; i < 337; i++)
                        {
                            bool ok = false;

                            for (int j = 0; j < 3; j++)
                            {
                                if (pakiet2 == null)
                                    pakiet2 = new byte[64];

                                // Byte offset of the block: i = 10 gives 480 = 0x01E0, sent as
                                // 0xE0 in byte 10 and 0x01 in byte 11. The largest offset, 336 *
                                // 48 = 16128, still fits a UInt16.
                                UInt16 Adres = (UInt16)(i * 48);

                                // Bytes 0–12: type 6, byte 1 = 60, bytes 2–3 zero, byte 4 the ID's
                                // last byte, byte 5 the offset's low byte, bytes 6–9 the ID, bytes
                                // 10–11 the offset, and byte 12 the count 48. The 48 payload bytes
                                // fill bytes 13–60.
                                pakiet2[0] = 6;
                                pakiet2[1] = 60;
                                pakiet2[2] = 0;
                                pakiet2[3] = 0;
                                pakiet2[4] = lokalneId[3];
                                pakiet2[5] = (byte)(Adres & 0xFF);
                                pakiet2[6] = lokalneId[0];
                                pakiet2[7] = lokalneId[1];
                                pakiet2[8] = lokalneId[2];
                                pakiet2[9] = lokalneId[3];
                                pakiet2[10] = (byte)(Adres & 0xFF);
                                pakiet2[11] = (byte)(Adres >> 8);
                                pakiet2[12] = 48;
                                for (int q = 0; q < 48; q++)
                                    pakiet2[13 + q] = pakietData[i * 48 + q];

                                // A failed write skips the remaining tries for this block, which
                                // then counts as failed.
                                if (!device.Write(pakiet2))
                                {
                                    break;
                                }

                                if (device.Read(out pakiet2) == true)
                                {
                                    if (pakiet2[0] == 6)
                                    {
                                        ok = true;
                                        try
                                        {
                                            // Progress goes to the info window when there is one;
                                            // any error from it is ignored so it can't stop the
                                            // stream.
                                            if (administracjaWindow.InfoWindowSafe != null)
                                                administracjaWindow.InfoWindowSafe.ProgressBar_Value = i;
                                        }
                                        catch (Exception)
                                        {

                                        }

                                        break;
                                    }
                                }
                            }

                            if (ok == false)
                            {
                                administracjaWindow.BladWuczaniaPilota = true;
                                break; //cały foreach
                            }
                        }

                        // Whether or not every block went through, the connection restarts after
                        // the stream; only a clean run reports the new ID to the admin window.
                        wyjscieZwhiley = true;
                        if (administracjaWindow.BladWuczaniaPilota == false)
                        {
                            administracjaWindow.OdczytanoNowegoPilota = true;
                            administracjaWindow.OdczytaneNadaneId = lokalneId;
                        }
                        #endregion

                    }
                }

                // The learning command {8, 1} goes out once per connection while
                // WuczaniePilotaAktywne is set; a pass that sends it doesn't count down awawria.
                if ((administracjaWindow != null) && (administracjaWindow.WuczaniePilotaAktywne == true) && (btekstPrzeslany == false))
                {
                    btekstPrzeslany = true;
                    #region Komenda uczenia pilotów
                    wiadomosc[0] = 8;
                    wiadomosc[1] = 1;

                    if (!device.Write(wiadomosc))
                    {
                        wyjscieZwhiley = true;
                        break;
                    }
                    #endregion
                }
                else
                {
                    // Example: after ten passes with no packet, awawria has gone from 10 to 0, and
                    // the next such pass drops the connection.
                    if (awawria == 0)
                    {
                        wyjscieZwhiley = true;
                        awawria = 10;
                        break;
                    }
                    else
                    {
                        awawria--;
                    }
                }

                // Each packet is handled with the users list read fresh under the shared lock, so
                // changes that KontrolujCzyDzialajaPiloty saves on the UI thread are not
                // overwritten.
                if (device.Read(out pakiet))
                    lock (listaUzytkownikowReaderWriter) //pakiet obsługiwany pod blokadą listy użytkowników
                {
                    awawria = 10;
                    listaUzytkownikowReaderWriter.Read(usersFile, out listaUzytkownikow);
                    int index;
                    switch (pakiet[0])
                    {
                        #region Error msg
                        // Type 4: raises "Błąd połączenia z Monitorem TFT!" for the device whose
                        // ID is in bytes 6–9; unknown IDs are ignored.
                        case 4:
                            index = Uzytkownik.FindIdInList(new byte[] { pakiet[6], pakiet[7], pakiet[8], pakiet[9] }, listaUzytkownikow);
                            if (index == -1)
                                break;
                            Delegate_NewWezwanie(listaUzytkownikow[index].NazwaUzytkownika, listaUzytkownikow[index].NrUzytkownika, "Błąd połączenia z Monitorem TFT!", 0);
                            break;
                        #endregion
                        #region Przywoływacz
                        // Type 1 is decoded by Pakiet: key 0x7F enrolls, 0x00 is a keep-alive,
                        // 1–10 are calls, and any other key is ignored.
                        case 1:
                            Pakiet odczytanyPakiet = new Pakiet(pakiet);
                            if ((odczytanyPakiet.Klawisz == 0x7F) && (administracjaWindow != null))
                            {
                                #region Rejestracja Urządzenia - i stąd bezpośrednie połączenie z TFT
                                // Enrollment packets are ignored unless learning mode is on in the
                                // admin window.
                                if (administracjaWindow.WuczaniePilotaAktywne == false)
                                {
                                    break;
                                }

                                index = Uzytkownik.FindIdInList(odczytanyPakiet.Id, listaUzytkownikow); //czy moduł już ma przydzielone ID
                                if (index != -1)
                                    listaUzytkownikow.RemoveAt(index);

                                KonfiguracjaAplikacji.ReadSettingsFromFile(appConfigFile, out konfigApki, konfiguracjaReaderWriter);

                                // Random IDs are drawn until one is not in the list, then the low
                                // two bits of the last byte are set to CzestotliwoscSystemu, as in
                                // TFT enrollment.
                                byte[] id = new byte[4];
                                do
                                {
                                    rng.NextBytes(id);
                                }
                                while (Uzytkownik.FindIdInList(id, listaUzytkownikow) != -1);

                                id[3] = (byte)(id[3] & 0xFC);
                                id[3] = (byte)(id[3] | konfigApki.CzestotliwoscSystemu);

                                // 12-byte type-2 reply. Bytes 2–3 are copied from the packet, byte
                                // 4 and bytes 6–9 come from the new ID, bytes 5 and 10 copy packet
                                // byte 10, and byte 11 is the low two bits of packet byte 9.
                                byte[] wiadomosc2 = new byte[12];
                                wiadomosc2[0] = 2; //nowe id
                                wiadomosc2[1] = 1;
                                wiadomosc2[2] = pakiet[2];
                                wiadomosc2[3] = pakiet[3];
                                wiadomosc2[4] = id[3];
                                wiadomosc2[5] = pakiet[10];
                                wiadomosc2[6] = id[0];
                                wiadomosc2[7] = id[1];
                                wiadomosc2[8] = id[2];
                                wiadomosc2[9] = id[3];
                                wiadomosc2[10] = pakiet[10];
                                wiadomosc2[11] = (byte)(pakiet[9] & 0x03);
                                if (!device.Write(wiadomosc2))
                                    wyjscieZwhiley = true;

                                // The list is saved with the old entry removed; the new ID reaches
                                // the admin window only through OdczytaneNadaneId.
                                listaUzytkownikowReaderWriter.Write(usersFile, listaUzytkownikow);
                                administracjaWindow.OdczytanoNowegoPilota = true;
                                administracjaWindow.OdczytaneNadaneId = id;
                                // Every enrollment ends this connection.
                                wyjscieZwhiley = true;
                                #endregion
                            }
                            else if (odczytanyPakiet.Klawisz == 0x00)
                            {
                                #region Obsługa keep alive pilota
                                index = Uzytkownik.FindIdInList(odczytanyPakiet.Id, listaUzytkownikow);
                                if (index == -1)
                                {
                                    break;
                                }
                                else
                                {
                                    // When SprawdzLicznik rejects the packet's counter, the packet
                                    // is dropped, but the list is still written back, keeping any
                                    // change SprawdzLicznik made.
                                    if (listaUzytkownikow[index].SprawdzLicznik(odczytanyPakiet.Licznik) == false)
                                    {
                                        listaUzytkownikowReaderWriter.Write(usersFile, listaUzytkownikow);
                                        break;
                                    }

                                    listaUzytkownikow[index].lastPacketTime = DateTime.Now.AddMilliseconds(1);
                                    // Signal strength is offset from byte 11: for example 100
                                    // gives -164 + 100 = -64.
                                    listaUzytkownikow[index].lastPacketRSSI = -164 + pakiet[11];
                                    listaUzytkownikow[index].batteryIsOkay = odczytanyPakiet.BateryIsOkay;
                                    // The packet itself is sent back as the reply: type 2, byte 1
                                    // = 1, and byte 11 replaced by the low two bits of byte 9.
                                    pakiet[0] = 2;
                                    pakiet[1] = 1;
                                    pakiet[11] = (byte)(pakiet[9] & 0x03);
                                    if (!device.Write(pakiet))
                                        wyjscieZwhiley = true;

                                    listaUzytkownikowReaderWriter.Write(usersFile, listaUzytkownikow);

                                    // Battery and range warnings carry the packet's key, here 0,
                                    // so they stay unaccepted and beep. AddWezwanie's one-minute
                                    // check drops a repeat of the same warning for the same user
                                    // within that minute.
                                    if (listaUzytkownikow[index].batteryIsOkay == false)
                                        Delegate_NewWezwanie(listaUzytkownikow[index].NazwaUzytkownika, listaUzytkownikow[index].NrUzytkownika, "Słaba bateria", odczytanyPakiet.Klawisz);
                                    if (listaUzytkownikow[index].zasiegIsOkay == false)
                                        Delegate_NewWezwanie(listaUzytkownikow[index].NazwaUzytkownika, listaUzytkownikow[index].NrUzytkownika, "Słaby zasięg", odczytanyPakiet.Klawisz);
                                }
                                #endregion
                            }
                            else if ((odczytanyPakiet.Klawisz >= 1) && (odczytanyPakiet.Klawisz <= 10))
                            {
                                #region Odczytano Przywołanie
                                index = Uzytkownik.FindIdInList(odczytanyPakiet.Id, listaUzytkownikow);
                                if (index == -1)
                                {
                                    break;
                                }
                                if (listaUzytkownikow[index].SprawdzLicznik(odczytanyPakiet.Licznik) == false)
                                {
                                    listaUzytkownikowReaderWriter.Write(usersFile, listaUzytkownikow);
                                    break;
                                }

                                listaUzytkownikow[index].lastPacketTime = DateTime.Now.AddMilliseconds(1);
                                listaUzytkownikow[index].lastPacketRSSI = -164 + pakiet[11];
                                listaUzytkownikow[index].batteryIsOkay = odczytanyPakiet.BateryIsOkay;

                                KonfiguracjaAplikacji.ReadSettingsFromFile(appConfigFile, out konfigApki, konfiguracjaReaderWriter);

                                // Only keys 1–8 get the reply. Keys 9 and 10 are logged without
                                // one and arrive already accepted through Delegate_NewWezwanie, so
                                // they don't beep.
                                if ((odczytanyPakiet.Klawisz >= 1) && (odczytanyPakiet.Klawisz <= 8))
                                {
                                    pakiet[0] = 2;
                                    pakiet[1] = 1;
                                    pakiet[11] = (byte)(pakiet[9] & 0x03);
                                    if (!device.Write(pakiet))
                                        wyjscieZwhiley = true;
                                }

                                listaUzytkownikowReaderWriter.Write(usersFile, listaUzytkownikow);
                                // The config is read again just before GetStatus turns the key
                                // into the status text.
                                KonfiguracjaAplikacji.ReadSettingsFromFile(appConfigFile, out konfigApki, konfiguracjaReaderWriter);
                                Delegate_NewWezwanie(listaUzytkownikow[index].NazwaUzytkownika, listaUzytkownikow[index].NrUzytkownika, konfigApki.GetStatus(odczytanyPakiet.Klawisz), odczytanyPakiet.Klawisz);
                                if (listaUzytkownikow[index].batteryIsOkay == false)
                                    Delegate_NewWezwanie(listaUzytkownikow[index].NazwaUzytkownika, listaUzytkownikow[index].NrUzytkownika, "Słaba bateria", odczytanyPakiet.Klawisz);
                                if (listaUzytkownikow[index].zasiegIsOkay == false)
                                    Delegate_NewWezwanie(listaUzytkownikow[index].NazwaUzytkownika, listaUzytkownikow[index].NrUzytkownika, "Słaby zasięg", odczytanyPakiet.Klawisz);
                                #endregion
                            }
                            break;
                        #endregion
                    }

                }
            }
            catch
            {
                // Any exception during a pass forces a reconnect through the outer loop.
                wyjscieZwhiley = true;
            }


        }

    }
}
#region OBSŁUGA MASTERA
/// <summary>
/// Builds the 337 × 48 = 16176-byte image streamed to the TFT. Each user's name takes 12 encoded
/// bytes at (NrUzytkownika - 1) * 12. The eight key status texts take slots 1000–1007, bytes
/// 12000–12095. Each user's 4-byte ID starts at byte 12132 + (NrUzytkownika - 1) * 4. Example: user
/// 3 has name bytes 24–35 and ID bytes 12140–12143. Unfilled bytes stay 0.
/// </summary>
private byte[] WygenerujDaneDlaTFT()
{
    byte[] wynik = new byte[337 * 48];

    #region wypełnij pilotami
    // The users file is read under the shared lock; the loop then works on the list read here.
    lock (listaUzytkownikowReaderWriter)
        listaUzytkownikowReaderWriter.Read(usersFile, out listaUzytkownikow);
    foreach (Uzytkownik uzytkownik in listaUzytkownikow)
    {
        byte[] temp2 = ConvertToKlawiatura(uzytkownik.NazwaUzytkownika, 12);
        for (int q = 0; q < 12; q++)
        {
            // NrUzytkownika must be between 1 and 1011. A value of 0 or less gives a negative
            // index, and 1012 or more runs the ID past byte 16175; either throws inside the
            // listener's try, which ends the connection.
            wynik[((uzytkownik.NrUzytkownika - 1) * 12) + q] = temp2[q];
        }
        for (int q = 0; q < 4; q++)
            wynik[(1011 * 12) + ((uzytkownik.NrUzytkownika - 1) * 4) + q] = uzytkownik.ID[q];
    }
    #endregion
    #region wypełnij statusami i godziną
    KonfiguracjaAplikacji.ReadSettingsFromFile(appConfigFile, out KonfiguracjaAplikacji k, konfiguracjaReaderWriter);

    byte[] temp = ConvertToKlawiatura(k.Status_Klawisz_1, 12);
    for (int q = 0; q < 12; q++)
    { wynik[12 * 1000 + q] = temp[q]; }
    temp = ConvertToKlawiatura(k.Status_Klawisz_2, 12);
    for (int q = 0; q < 12; q++)
    { wynik[12 * 1001 + q] = temp[q]; }
    temp = ConvertToKlawiatura(k.Status_Klawisz_3, 12);
    for (int q = 0; q < 12; q++)
    { wynik[12 * 1002 + q] = temp[q]; }
    temp = ConvertToKlawiatura(k.Status_Klawisz_4, 12);
    for (int q = 0; q < 12; q++)
    { wynik[12 * 1003 + q] = temp[q]; }
    temp = ConvertToKlawiatura(k.Status_Klawisz_5, 12);
    for (int q = 0; q < 12; q++)
    { wynik[12 * 1004 + q] = temp[q]; }
    temp = ConvertToKlawiatura(k.Status_Klawisz_6, 12);
    for (int q = 0; q < 12; q++)
    { wynik[12 * 1005 + q] = temp[q]; }
    temp = ConvertToKlawiatura(k.Status_Klawisz_7, 12);
    for (int q = 0; q < 12; q++)
    { wynik[12 * 1006 + q] = temp[q]; }
    temp = ConvertToKlawiatura(k.Status_Klawisz_8, 12);
    for (int q = 0; q < 12; q++)
    { wynik[12 * 1007 + q] = temp[q]; }
    #endregion
    return wynik;
}
/// <summary>
/// Encodes text into exactly n bytes, one byte per character through the table below. Longer text
/// is cut at n, shorter text is padded with zeros, null gives all zeros, and characters not in the
/// table become 0; upper and lower case map to the same byte.
/// </summary>
private byte[] ConvertToKlawiatura(string text, int n)
{
    byte[] result = new byte[n];
    if (text == null)
        return result;
    for (int i = 0; i < text.Length && i < result.Length; i++)
    {
        // Each UTF-16 character is compared as a one-character string.
        switch (text.ElementAt(i).ToString())
        {
            case "ą":
            case "Ą":
                result[i] = 0x11;
                break;
            case "a":
            case "A":
                result[i] = 0x01;
                break;
            case "b":
            case "B":
                result[i] = 0x21;
                break;
            case "c":
            case "C":
                result[i] = 0x31;
                break;
            case "ć":
            case "Ć":
                result[i] = 0x41;
                break;
            case "d":
            case "D":
                result[i] = 0x51;
                break;
            case "e":
            case "E":
                result[i] = 0x61;
                break;
            case "ę":
            case "Ę":
                result[i] = 0x71;
                break;
            case "f":
            case "F":
                result[i] = 0x81;
                break;
            case "g":
            case "G":
                result[i] = 0x91;
                break;
            case "h":
            case "H":
                result[i] = 0xA1;
                break;
            case "i":
            case "I":
                result[i] = 0x02;
                break;
            case "j":
            case "J":
                result[i] = 0x12;
                break;
            case "k":
            case "K":
                result[i] = 0x22;
                break;
            case "l":
            case "L":
                result[i] = 0x32;
                break;
            case "ł":
            case "Ł":
                result[i] = 0x42;
                break;
            case "m":
            case "M":
                result[i] = 0x52;
                break;
            case "n":
            case "N":
                result[i] = 0x62;
                break;
            case "ń":
            case "Ń":
                result[i] = 0x72;
                break;
            case "o":
            case "O":
                result[i] = 0x82;
                break;
            case "ó":
            case "Ó":
                result[i] = 0x92;
                break;
            case "p":
            case "P":
                result[i] = 0xA2;
                break;
            case "q":
            case "Q":
                result[i] = 0x03;
                break;
            case "r":
            case "R":
                result[i] = 0x13;
                break;
            case "s":
            case "S":
                result[i] = 0x23;
                break;
            case "ś":
            case "Ś":
                result[i] = 0x33;
                break;
            case "t":
            case "T":
                result[i] = 0x43;
                break;
            case "u":
            case "U":
                result[i] = 0x53;
                break;
            case "w":
            case "W":
                result[i] = 0x63;
                break;
            case "v":
            case "V":
                result[i] = 0x73;
                break;
            case "x":
            case "X":
                result[i] = 0x83;
                break;
            case "y":
            case "Y":
                result[i] = 0x93;
                break;
            case "z":
            case "Z":
                result[i] = 0xA3;
                break;
            case "ż":
            case "Ż":
                result[i] = 0x04;
                break;
            case "ź":
            case "Ź":
                result[i] = 0x14;
                break;

            case "0":
                result[i] = 0x10;
                break;
            case "5":
                result[i] = 0x60;
                break;
            case "1":
                result[i] = 0x20;
                break;
            case "6":
                result[i] = 0x70;
                break;
            case "2":
                result[i] = 0x30;
                break;
            case "7":
                result[i] = 0x80;
                break;
            case "3":
                result[i] = 0x40;
                break;
            case "8":
                result[i] = 0x90;
                break;
            case "4":
                result[i] = 0x50;
                break;
            case "9":
                result[i] = 0xA0;
                break;

            case "|":
                result[i] = 0x84;
                break;
            case ">":
                result[i] = 0x94;
                break;
            case "<":
                result[i] = 0x74;
                break;
            case ":":
                result[i] = 0x54;
                break;
            case ".":
                result[i] = 0x24;
                break;
            case "-":
                result[i] = 0x44;
                break;
            case "+":
                result[i] = 0x34;
                break;
            case "!":
                result[i] = 0x64;
                break;

            default:
                result[i] = 0x00;
                break;
        }
    }

    return result;
}
#endregion
#region Delegates
/// <summary>
/// Called from the listener thread and the silence check; the entry is built and added on the UI
/// thread. Keys above 8 produce entries already accepted and described, so only keys up to 8 beep.
/// The main window is restored and each open child window is minimized, so the new call is in view.
/// </summary>
void Delegate_NewWezwanie(string nazwaUzytkownika, int nrUzytkownika, string status, int klawisz)
{
    Dispatcher.BeginInvoke(new Action(() =>
    {
        // Stamped when the UI thread runs the action, not when the packet was read.
        Wezwanie noweWezwanie = new Wezwanie()
        {
            Data = DateTime.Now.AddMilliseconds(1),
            NazwaUzytkowniak = nazwaUzytkownika,
            NrUzytkownia = nrUzytkownika,
            OpisWezwania = string.Empty,
            Klawisz = klawisz.ToString(),
            Status = status,
            OpisWezwaniaZostalWpisany = false,
            WezwanieZostaloZaakceptowane = false,
            Rodzaj = RodzajWpisu.Wezwanie
        };
        if (klawisz > 8)
        {
            noweWezwanie.OpisWezwaniaZostalWpisany = true;
            noweWezwanie.WezwanieZostaloZaakceptowane = true;
        }
        AddWezwanie(noweWezwanie);
        this.WindowState = WindowState.Normal;
        if (messageBoxWindow != null)
            messageBoxWindow.WindowState = WindowState.Minimized;
        if (dialogBoxWindow != null)
            dialogBoxWindow.WindowState = WindowState.Minimized;
        if (administracjaWindow != null)
            administracjaWindow.WindowState = WindowState.Minimized;
        if (historiaWindow != null)
            historiaWindow.WindowState = WindowState.Minimized;
        if (stanSystemuWindow != null)
            stanSystemuWindow.WindowState = WindowState.Minimized;
        if (passwordWindow != null)
            passwordWindow.WindowState = WindowState.Minimized;
    }));
}
/// <summary>
/// Makes the "not detected" state on the UI thread: clears ModulIsConnected on an open admin window
/// and turns usbLabel red.
/// </summary>
void Delegate_NieWykrytoPuszki_SetLabel()
{
    Dispatcher.BeginInvoke(new Action(() =>
    {
        try
        {
            if (administracjaWindow != null)
                administracjaWindow.ModulIsConnected = false;
        }
        catch
        { }
        usbLabel.Content = "nie wykryto modułu Proxima";
        usbLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0xFF, 0x4D, 0x4D));
    }));
}
/// <summary>
/// Makes the "detected" state on the UI thread: sets ModulIsConnected on an open admin window and
/// turns usbLabel green; the listener calls this on every pass.
/// </summary>
void Delegate_WykrytoPuszke_SetLabel()
{
    Dispatcher.BeginInvoke(new Action(() =>
    {
        try
        {
            if (administracjaWindow != null)
                administracjaWindow.ModulIsConnected = true;
        }
        catch
        { }
        usbLabel.Content = "wykryto moduł Proxima";
        usbLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0x1A, 0xDE, 0x1A));
    }));
}
#endregion
    }
}
