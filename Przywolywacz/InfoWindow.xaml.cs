using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Przywolywacz
{
    /// <summary>
    /// Logika interakcji dla klasy InfoWindow.xaml
    /// </summary>
    public partial class InfoWindow : Window
    {
        /// <summary>
        /// Gets or sets the flaga konca safe.
        /// </summary>
        /// <value>
        /// The flaga konca safe.
        /// </value>
        public bool flagaKoncaSafe
        {
            // Locked so other threads can poll this flag while the UI thread sets it when the
            // window closes.
            get
            {
                lock (myLock)
                {
                    return flagaKonca;
                }
            }
            set
            {
                lock (myLock)
                {
                    flagaKonca = value;
                }
            }
        }

        /// <summary>
        /// The flaga konca
        /// </summary>
        private bool flagaKonca = false;
        /// <summary>
        /// The global lock object
        /// </summary>
        private object myLock = new object();

        /// <summary>
        /// Gets or sets the name of a NazwaOkna.
        /// </summary>
        /// <value>The name of the okna.</value>
        public string NazwaOkna
        {
            set
            {
                label.Content = value;
            }
            get
            {
                return label.Content.ToString();
            }
        }

        /// <summary>
        /// Ustawia lub pobiera opis.
        /// </summary>
        /// <value>
        /// Opis.
        /// </value>
        public string Opis
        {
            set
            {
                descriptionLabel.Text = value;
            }
            get
            {
                return descriptionLabel.Text;
            }
        }

        /// <summary>
        /// Sets the ProgressBar is visable.
        /// </summary>
        /// <value>
        /// The ProgressBar visability.
        /// </value>
        public bool ProgressBar_IsVisable
        {
            set
            {
                // Hidden keeps the bar's layout space, so the window does not reflow when it is
                // toggled.
                if (value)
                    ProgressBar.Visibility = Visibility.Visible;
                else
                    ProgressBar.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sets the ProgressBar value.
        /// </summary>
        /// <value>
        /// The ProgressBar ProgressBar_Value.
        /// </value>
        public double ProgressBar_Value
        {
            // Only this setter goes through the Dispatcher, so it can be called from a worker
            // thread. The other setters touch controls directly and must run on the UI thread.
            set
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Clamps to the range 0 to Maximum. With Maximum 100, a value of 130 shows 100
                    // and -5 shows 0. The lower bound is 0, not Minimum.
                    ProgressBar.Value = Math.Max(0, Math.Min(value, ProgressBar.Maximum));
                }));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoWindow" /> class.
        /// </summary>
        public InfoWindow(string title, string description, bool progressBarVisable)
        {
            InitializeComponent();
            descriptionLabel.IsEnabled = false;
            label.Content = title;
            descriptionLabel.Text = description;
            ProgressBar_IsVisable = progressBarVisable;
            // Indeterminate mode animates without a range, so no Minimum or Maximum is set here.
            ProgressBar.IsIndeterminate = true;
        }

        public InfoWindow(string title, string description, bool progressBarVisable, double min, double max)
        {
            InitializeComponent();
            descriptionLabel.IsEnabled = false;
            label.Content = title;
            descriptionLabel.Text = description;
            ProgressBar_IsVisable = progressBarVisable;
            // Determinate mode shows progress from Minimum to Maximum and starts at 0 until
            // ProgressBar_Value is set.
            ProgressBar.IsIndeterminate = false;
            ProgressBar.Minimum = min;
            ProgressBar.Maximum = max;
            ProgressBar.Value = 0;
        }

        /// <summary>
        /// Move Window on click
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is held, which is why it runs from the
            // button-down handler.
            DragMove();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Closed"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Raising the flag here covers every way the window can close, not only the exit
            // button.
            flagaKoncaSafe = true;
        }

        /// <summary>
        /// Handles the Click event of the ExitButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so the flag is already true when closing starts. OnClosed sets it
            // again.
            flagaKoncaSafe = true;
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
    }
}
