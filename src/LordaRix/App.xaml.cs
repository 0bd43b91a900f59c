/*
 * Startup passes the command-line arguments to a Parser, then ends the process with exit code 0
 * unless an error window is showing; exceptions are reported in a message box.
 */
using LordaRix.Utilities;
using System;
using System.Windows;
namespace LordaRix
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Parser parser = new Parser();
                parser.ParseArguments(e.Args);
                // Returning instead of exiting keeps the application running while the error
                // window is open.
                if (ErrorWindow.IsErrorWindowVisible)
                { return; }
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
