/*
 * Asks for a password and checks it against Haslo, with a reset path: after a wrong entry, four
 * random digits are shown, and a matching reset code is derived from them by Decrypt.
 * Zatwierdz_Click, reached by the button or by the Return key, does the checking and sets the
 * public fields the caller reads after the window closes. Confirmation messages open in a
 * non-modal MyMessageBox while this window is disabled. A 500 ms DispatcherTimer polls that box's
 * close flag, then re-enables this window, or closes it when a reset has succeeded.
 */
using Przywolywacz.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WpfStyle;

namespace Przywolywacz
{
    /// <summary>
    /// Logika interakcji dla klasy PasswordWindow.xaml
    /// </summary>
    public partial class PasswordWindow : Window
    {
        private bool isClosed = false;
        /// <summary>
        /// Set only in OnClosed; the lock lets other threads poll it while the window closes.
        /// </summary>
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


        /// <summary>
        /// True once the user has confirmed at least once; ExitButton_Click clears it, so a caller
        /// can tell cancelling from confirming.
        /// </summary>
        public bool Zatweirdzone = false;
        public string WprowadzoneHaslo = string.Empty;

        /// <summary>
        /// When null, any input is accepted and the first confirmation closes the window.
        /// </summary>
        public string Haslo;

        /// <summary>
        /// Resetuje haslo
        /// </summary>
        public bool ResetHasla = false;
        /// <summary>
        /// The four displayed digits, each 1..8; Zatwierdz_Click decrypts a copy so the displayed
        /// values stay unchanged.
        /// </summary>
        int[] rescueNumbers; //Do reset hasla

        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordWindow"/> class.
        /// </summary>
        public PasswordWindow()
        {
            InitializeComponent();
            Password_PasswordBox.Focus();
            // Polling rather than an event is how this window learns that the message box has
            // closed.
            Timer_MyMessageBox = new System.Windows.Threading.DispatcherTimer();
            Timer_MyMessageBox.Tick += new EventHandler(IRQ_Timer_MyMessageBox);
            Timer_MyMessageBox.Interval = new TimeSpan(0, 0, 0, 0, 500);
            Timer_MyMessageBox.Start();
        }

        private void IRQ_Timer_MyMessageBox(Object sender, EventArgs e)
        {
            // Does nothing while no box is open. After the box reports closing, the reference is
            // cleared so later ticks do nothing until the next box opens.
            if (messageBoxWindow != null)
            {
                if (messageBoxWindow.flagaKoncaSafe)
                {
                    IsEnabled = true;
                    // A successful reset closes this window as soon as the user dismisses the
                    // confirmation.
                    if (ResetHasla)
                        this.Close();
                    messageBoxWindow = null;
                }
            }
        }

        MyMessageBox messageBoxWindow;
        System.Windows.Threading.DispatcherTimer Timer_MyMessageBox;
        /// <summary>
        /// Show my message box
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="title">The title.</param>
        public void myMessageBox_Show(String description, String title)
        {
            // The window stays disabled until the timer sees the box's flag turn true.
            IsEnabled = false;
            messageBoxWindow = new MyMessageBox(title, description);
            // Cleared explicitly so a stale true value cannot let the next tick re-enable this
            // window at once.
            messageBoxWindow.flagaKoncaSafe = false;
            messageBoxWindow.Owner = this;
            messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            messageBoxWindow.Show();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Passes null sender and args; Zatwierdz_Click does not use them.
            if (e.Key == System.Windows.Input.Key.Return)
                Zatwierdz_Click(null, null);
        }

        #region OnMouse movements
        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Closed"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnClosed(EventArgs e)
        {
            // Stopped first so no tick runs against a closed window.
            Timer_MyMessageBox.Stop();
            this.IsClosed = true;
            base.OnClosed(e);
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Handles the Click event of the ExitButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling leaves WprowadzoneHaslo as it was and only marks the result as
            // unconfirmed.
            Zatweirdzone = false;
            Close();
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

        /// <summary>
        /// Zatwierdz button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Zatwierdz_Click(object sender, RoutedEventArgs e)
        {
            Zatweirdzone = true;
            WprowadzoneHaslo = Password_PasswordBox.Password;
            //RESET
            if ((string)RescueNumbers_Label.Content != string.Empty)
            {
                // The label is non-empty only after a failed attempt has filled rescueNumbers.
                int[] decryptedNumbers = (int[])rescueNumbers.Clone();
                Decrypt(decryptedNumbers);
                // Each decrypted value is mapped to 1..8 by keeping the low three bits and adding
                // one; for example 13 & 7 = 5, giving 6.
                decryptedNumbers[0] &= 7;
                decryptedNumbers[0] += 1;
                decryptedNumbers[1] &= 7;
                decryptedNumbers[1] += 1;
                decryptedNumbers[2] &= 7;
                decryptedNumbers[2] += 1;
                decryptedNumbers[3] &= 7;
                decryptedNumbers[3] += 1;
                // Concatenates four digits into a code such as "6213", compared as a string with
                // the entered password.
                String pass = string.Concat(decryptedNumbers[0], decryptedNumbers[1], decryptedNumbers[2], decryptedNumbers[3]);
                if (pass == this.WprowadzoneHaslo)
                {
                    this.ResetHasla = true;
                    myMessageBox_Show("Hasło zostało pomyślnie zresetowane! Prosimy o wprowadzenie nowego hasła w zakładce Nowe hasło.", "Reset hasła");
                }
            }


            // After a successful reset this branch usually runs too, so new digits are drawn while
            // the message box is shown.
            if (WprowadzoneHaslo == Haslo || Haslo == null)
                Close();
            else
            {
                Password_PasswordBox.Password = string.Empty;
                Label.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 77, 77));
                Random los = new Random();
                // A fresh array replaces the old one, so each wrong attempt needs a new reset
                // code.
                rescueNumbers = new int[4];
                RescueNumbers_Label.Content = string.Empty;
                for (int i = 0; i < 4; i++)
                {
                    // Next(1, 9) yields 1..8; the label gets the same digits in order.
                    rescueNumbers[i] = (byte)los.Next(1, 9);
                    RescueNumbers_Label.Content += rescueNumbers[i].ToString();
                }
            }
        }

        /// <summary>
        /// Transforms four values in place, treating them as one 32-bit register with buffer[3] as
        /// the high byte and buffer[0] as the low byte. It runs 66 outer rounds of 8 bit steps
        /// each, 528 steps in all.
        /// </summary>
        private static void Decrypt(int[] buffer)
        {

            int[] hox = new int[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            int hi, mi, Y;
            byte x, ipos; 
            // Y walks hox downward from index 1, wrapping from -1 to 7, taking one entry per outer
            // round.
            Y = 1; 

                for (ipos = 66; ipos > 0; ipos--)
                {  
                    x = (byte)hox[Y--];
                    if (Y < 0) Y += 8; 

                    for (mi = 8; mi > 0; mi--)
                    {  
                        // Bits 6 and 1 of buffer[3] choose one of four starting values for hi.
                        if (((buffer[3] >> 6) & 1) == 1)
                            if (((buffer[3] >> 1) & 1) == 0) hi = 58; else hi = 92;
                        else
                            if (((buffer[3] >> 1) & 1) == 0) hi = 116; else hi = 46;   
                        // Bit 3 of buffer[2] swaps the nibbles; bit 0 of buffer[1] and bit 0 of
                        // buffer[0] shift hi left by 2 and by 1. Each result is masked back to a
                        // byte.
                        if (((buffer[2] >> 3) & 1) == 1)
                        {  
                            hi = (hi >> 4) | (hi << 4);
                            hi &= 0xFF;
                        }  
                        if ((buffer[1] & 1) ==1)
                        {  
                            hi <<= 2;
                            hi &= 0xFF;
                        }  
                        if ((buffer[0] & 1) == 1)
                        {  
                            hi <<= 1;
                            hi &= 0xFF;
                        }  
                        // Mixes in the current register bytes and the step's bit source x; only
                        // bit 7 of the result is used.
                        hi ^= buffer[1] ^ buffer[3] ^ x;
                        hi &= 0xFF; 

                        // Shifts the whole register left by one bit, carrying each byte's top bit
                        // into the next higher byte; the masks keep every element within 0..255.
                        buffer[3] <<= 1;
                        buffer[3] &= 0xFF;
                        if (((buffer[2] >> 7) & 1) == 1)
                            buffer[3] |= 1;
 
                        buffer[2] <<= 1;
                        buffer[2] &= 0xFF;
                        if (((buffer[1] >> 7) & 1) == 1)
                            buffer[2] |= 1;

                        buffer[1] <<= 1;
                        buffer[1] &= 0xFF;
                        if (((buffer[0] >> 7) & 1) == 1)
                            buffer[1] |= 1;

                        buffer[0] <<= 1;
                        buffer[0] &= 0xFF; 
                        // The new low bit of the register is the top bit of hi.
                        if (((hi >> 7) & 1) == 1)
                            buffer[0] |= 1;

                        x <<= 1;
                        x &= 0xFF; 
                }
            }
        }
        #endregion
    }
}
