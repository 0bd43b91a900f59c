using System;
using System.Windows;

namespace LordaRix
{
    /// <summary>
    /// Tells the user that the requested item could not be opened. While it shows, the application
    /// stays alive; closing it ends the application.
    /// </summary>
    public partial class ErrorWindow : Window
    {
        public static bool IsErrorWindowVisible { get; private set; }

        public ErrorWindow()
        {
            InitializeComponent();
        }

        public static void SetErrorWindow()
        {
            ErrorWindow window = new ErrorWindow();
            IsErrorWindowVisible = true;
            window.Show();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            IsErrorWindowVisible = false;
            Application.Current.Shutdown();
        }
    }
}
