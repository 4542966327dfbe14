// Stand-in for the maker's WpfStyle dialog library, which cannot be had: a plain window with the
// message and an OK button; flagaKoncaSafe turns true when it closes, as the callers poll it.
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfStyle
{
    public class MyMessageBox : Window
    {
        private bool flagaKonca = false;
        private object myLock = new object();
        public bool flagaKoncaSafe
        {
            get { lock (myLock) { return flagaKonca; } }
            set { lock (myLock) { flagaKonca = value; } }
        }

        public MyMessageBox(string title, string description)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            StackPanel panel = new StackPanel { Margin = new Thickness(15) };
            panel.Children.Add(new TextBlock { Text = description, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            Button okButton = new Button { Content = "OK", Width = 80, Margin = new Thickness(0, 15, 0, 0), HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true };
            okButton.Click += (s, e) => Close();
            panel.Children.Add(okButton);
            Content = panel;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            flagaKoncaSafe = true;
        }
    }
}
