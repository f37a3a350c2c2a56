/*
 * Declares the bindable surface of a left-hand panel: two boolean flags and two commands are
 * registered as WPF dependency properties, each with a property wrapper that reads and writes the
 * dependency property store, so a hosting view can bind them in XAML. The constructor only loads
 * the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.LeftPanel
{
    public partial class LeftPanelUserControl : UserControl
    {
        /// <summary>
        /// Defaults to false, so anything bound to it reads false until the host binds or sets a
        /// value.
        /// </summary>
        public static readonly DependencyProperty IsLicenceAvailableProperty = 
            DependencyProperty.Register("IsLicenceAvailable", typeof(bool), typeof(LeftPanelUserControl),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Defaults to true, unlike the licence flag, so the button counts as visible when nothing
        /// is bound.
        /// </summary>
        public static readonly DependencyProperty IsQuickMeasurementButtonVisibleProperty = 
            DependencyProperty.Register("IsQuickMeasurementButtonVisible", typeof(bool), typeof(LeftPanelUserControl),
                new FrameworkPropertyMetadata(true));
        
        /// <summary>
        /// Both commands default to null; a button bound to a null command does nothing when
        /// clicked.
        /// </summary>
        public static readonly DependencyProperty NavigateToTableCommandProperty =
            DependencyProperty.Register("NavigateToTableCommand", typeof(ICommand), typeof(LeftPanelUserControl), new UIPropertyMetadata(null));

        public static readonly DependencyProperty NavigateToPreviewCommandProperty =
            DependencyProperty.Register("NavigateToPreviewCommand", typeof(ICommand), typeof(LeftPanelUserControl), new UIPropertyMetadata(null));

        public LeftPanelUserControl()
        {
            InitializeComponent();
        }

        public bool IsLicenceAvailable
        {
            get => (bool)GetValue(IsLicenceAvailableProperty);
            set => SetValue(IsLicenceAvailableProperty, value);
        }
        
        public bool IsQuickMeasurementButtonVisible
        {
            get => (bool)GetValue(IsQuickMeasurementButtonVisibleProperty);
            set => SetValue(IsQuickMeasurementButtonVisibleProperty, value);
        }
        
        public ICommand NavigateToTableCommand
        {
            get => (ICommand)GetValue(NavigateToTableCommandProperty);
            set => SetValue(NavigateToTableCommandProperty, value);
        }

        public ICommand NavigateToPreviewCommand
        {
            get => (ICommand)GetValue(NavigateToPreviewCommandProperty);
            set => SetValue(NavigateToPreviewCommandProperty, value);
        }
    }
}
