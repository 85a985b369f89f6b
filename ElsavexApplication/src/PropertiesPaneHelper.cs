using SynthEditCli;

namespace SynthEditWpf
{
    /// <summary>
    /// Which of a module's plugs and parameters the properties pane shows.
    /// </summary>
    public static class PropertiesPaneHelper
    {
        /// <summary>
        /// Each filter casts blindly, so the view it filters must hold only that one view-model
        /// type.
        /// </summary>
        public static bool FilterPropertyPlugs(object item)
        {
            return ((PlugViewModel)item).isVisibleInPropertiesPane;
        }

        public static bool FilterParameters(object item)
        {
            return ((ParameterViewModel)item).isVisibleInPropertiesPane;
        }
    }
}
