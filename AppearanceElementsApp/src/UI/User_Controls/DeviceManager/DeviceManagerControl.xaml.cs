namespace AppearanceElementsApp.UI.User_Controls.DeviceManager
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for DeviceManagerControl.xaml
    /// </summary>
    public partial class DeviceManagerControl : UserControl
    {
        public DeviceManagerControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Registered as a dependency property so the hosting view can bind a close command to it.
        /// It defaults to null.
        /// </summary>
        public ICommand CloseCommand
        {
            // Bindings call GetValue and SetValue directly and skip this wrapper, so logic added
            // to the getter or setter won't run on binding updates.
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }

        // Using a DependencyProperty as the backing store for CloseCommand.  This enables animation, styling, binding, etc...


        public static readonly DependencyProperty CloseCommandProperty =
            DependencyProperty.Register(
                nameof(CloseCommand),
                typeof(ICommand),
                typeof(DeviceManagerControl),
                new PropertyMetadata(null));
    }
}
