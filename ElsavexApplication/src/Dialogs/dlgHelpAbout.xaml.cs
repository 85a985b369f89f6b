using System.Windows;

namespace SynthEditWpf.Dialogs
{
    /// <summary>
    /// The About box: version and year; the caller fills UserName and ModuleCount.
    /// </summary>
    public partial class dlgHelpAbout : Window
    {
        public dlgHelpAbout(string version, string year, bool isStoreApp)
        {
            InitializeComponent();
            VersionText.Text = "Version " + version;
            CopyrightText.Text = "Copyright " + year;
            // The store-edition note is only made visible for the store app; otherwise its XAML
            // visibility stays.
            if (isStoreApp)
                StoreEditionText.Visibility = Visibility.Visible;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
