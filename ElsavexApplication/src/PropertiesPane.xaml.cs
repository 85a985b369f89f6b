using System.Windows;
using System.Windows.Controls;
using SynthEditCli;

namespace SynthEditWpf
{
    /// <summary>
    /// The selected module's plugs and parameters, each with its value to edit.
    /// </summary>
    public partial class PropertiesPane : UserControl
    {
        public PropertiesPane()
        {
            InitializeComponent();
        }
    }

    // Picks the template that edits a parameter's value, keyed as OnParamUpdateFromHost names it
    public class ParameterTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The item must be a ParameterViewModel; any other type makes this cast throw
        /// InvalidCastException.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            string key;
            switch (((ParameterViewModel)item).Datatype())
            {
                case 1:
                case 12:
                    key = "ValueString";
                    break;
                case 3:
                case 6:
                    key = "ValueDouble";
                    break;
                case 4:
                    key = "ValueBool";
                    break;
                case 8:
                    key = "ValueInt";
                    break;
                // Any datatype not listed above gets the "NoValue" template, so that resource has
                // to exist as well.
                default:
                    key = "NoValue";
                    break;
            }
            // FindResource searches upward from the container and throws when a key is missing, so
            // all five keys must be reachable from there.
            return (DataTemplate)((FrameworkElement)container).FindResource(key);
        }
    }
}
