/*
 * Chooses a view template from an integer item, looking each template up by resource key from the
 * container.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement
{
    public class IdStandardMeasurementViewTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TableViewTemplate { get; set; }

        public DataTemplate SettingsViewTemplate { get; set; }

        public DataTemplate PreviewViewTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // An item that is not a boxed int is treated as 0, which selects the preview template.
            var value = item as int? ?? 0;

            var element = container as FrameworkElement;

            // Both 1 and any other unknown value fall back to the table template, the same one
            // used for 2.
            return value switch
            {
                0 => element.FindResource("PreviewViewTemplate") as DataTemplate,
                2 => element.FindResource("TableViewTemplate") as DataTemplate,
                3 => element.FindResource("SettingsViewTemplate") as DataTemplate,
                _ => element.FindResource("TableViewTemplate") as DataTemplate
            };
        }
    }
}
