/*
 * Code-behind for a user control that does nothing beyond loading its XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls.GenericEntryInstruction
{
    /// <summary>
    /// Interaction logic for GenericEntryInstruction.xaml
    /// </summary>
    public partial class GenericEntryInstruction : UserControl
    {
        public GenericEntryInstruction()
        {
            InitializeComponent();
        }
    }
}
