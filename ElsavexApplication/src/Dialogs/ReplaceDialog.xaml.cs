using System.Windows;

namespace SynthEditWpf.Dialogs
{
    /// <summary>
    /// Picks a module type from the engine's module list to put in place of module 'handle'
    /// (-1 from Find: none, the chosen module is added).
    /// </summary>
    public partial class ReplaceDialog : Window
    {
        private readonly ApplicationViewModel applicationViewModel;
        private readonly int handle;

        public ReplaceDialog(ApplicationViewModel applicationViewModel, int handle, string moduleId)
        {
            InitializeComponent();
            this.applicationViewModel = applicationViewModel;
            this.handle = handle;
            ModuleList.ItemsSource = applicationViewModel.ModuleIds();
            // This preselects the current type. If moduleId is not in the list, nothing is
            // selected.
            ModuleList.SelectedItem = moduleId;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, OK just closes and the module is left as it was.
            if (ModuleList.SelectedItem != null)
                applicationViewModel.ReplaceModule(handle, (string)ModuleList.SelectedItem);
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
