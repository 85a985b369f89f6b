using System.Windows;

namespace SynthEditWpf
{
    /// <summary>
    /// The program's start: keeps the command line and opens the main window.
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Starts empty rather than null, so the argument loop in MainWindow needs no null check.
        /// </summary>
        public static string[] mArgs = new string[0];

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            mArgs = e.Args;
            new Elsavex.Application.MainWindow().Show();
        }
    }
}
