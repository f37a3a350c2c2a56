using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;

namespace AppearanceElementsApp.UI.User_Controls
{
    /// <summary>
    /// Interaction logic for DefinableButtonControl.xaml
    /// </summary>
    [ObservableObject]
    public partial class DefinableButtonControl : UserControl
    {
        #region Binding Properties
        /// <summary>
        /// A list of user interface elements that may be shown when the button is clicked
        /// </summary>
        public List<UIElement> Elements
        {
            get => (List<UIElement>)GetValue(ElementsProperty);
            set => SetValue(ElementsProperty, value);
        }
        /// <summary>
        /// The index of the current element in the <see cref="Elements"/> list.
        /// Use this as a two-way binding to read and update the current UI element
        /// </summary>
        public int CurrentElementIndex
        {
            get => (int)GetValue(CurrentElementIndexProperty);
            set => SetValue(CurrentElementIndexProperty, value);
        }
        private static void OnElementIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DefinableButtonControl).OnElementIndexChanged(e);
        }

        private void OnElementIndexChanged(DependencyPropertyChangedEventArgs a)
        {
            Update();
        }

        /// <summary>
        /// If <see langword="true"/>, a popup button will be shown allowing the user to select a different element
        /// </summary>
        public bool PopoutEnabled
        {
            get => (bool)GetValue(PopoutEnabledProperty);
            set 
            { 
                SetValue(PopoutEnabledProperty, value);
                // Bindings set the dependency property without this setter, so this notification
                // fires only when code assigns the property.
                OnPropertyChanged(nameof(PopoutEnabled));
            }
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Defines a dependency property reference to <see cref="Elements"/>
        /// </summary>
        public static readonly DependencyProperty ElementsProperty =
            DependencyProperty.Register("Elements", typeof(List<UIElement>), typeof(DefinableButtonControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Defines a dependency property reference to <see cref="CurrentElementIndex"/>
        /// </summary>
        public static readonly DependencyProperty CurrentElementIndexProperty =
            DependencyProperty.Register("CurrentElementIndex", typeof(int), typeof(DefinableButtonControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, OnElementIndexChanged));

        /// <summary>
        /// Defines a dependency property reference to <see cref="PopoutEnabled"/>
        /// </summary>
        public static readonly DependencyProperty PopoutEnabledProperty =
            DependencyProperty.Register("PopoutEnabled", typeof(bool), typeof(DefinableButtonControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        #endregion

        /// <summary>
        /// The selected UIElement
        /// </summary>
        [ObservableProperty]
        private UIElement _currentElement;
        /// <summary>
        /// A list of all availabe options, not including the selected UIElement
        /// </summary>
        [ObservableProperty]
        private List<UIElement> _options = new List<UIElement>();

        /// <summary>
        /// Instantiate the user control.
        /// </summary>
        public DefinableButtonControl()
        {
            InitializeComponent();
            // The registered default is null, so each control gets its own empty list here.
            this.Elements = new List<UIElement>();
        }

        private void PART_Options_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int i = (sender as ListView).SelectedIndex;
            // SelectedIndex is -1 when nothing is selected, for example after Options is replaced,
            // so there is nothing to map.
            if(i >= 0)
            {
                // Options leaves out the current element, so the ListView index does not match
                // Elements; map it back through the element reference.
                CurrentElementIndex = this.Elements.IndexOf(this.Options.ElementAt(i));
            }

        }

        private void Update()
        {
            if (Elements.Count > 0)
            {
                // CurrentElementIndex must lie in 0..Count-1 here, or ElementAt throws.
                this.CurrentElement = this.Elements.ElementAt(CurrentElementIndex);
                this.CurrentElement.IsHitTestVisible = true;
                // The comparison is by reference, so every copy of the current element is left
                // out. A new list is assigned so the change notification for Options fires.
                this.Options = this.Elements.Where(el => el != this.CurrentElement).ToList();
                for (int i = 0; i < Options.Count; i++)
                {
                    // Only the current element takes mouse input; the listed options do not.
                    Options[i].IsHitTestVisible = false;
                }
            }

            // Any index change, including one made from the popup list, closes the popup.
            if (ToggledPopup.IsOpen)
            {
                ToggledPopup.IsOpen = false;
            }
        }

        private void RootDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            for(int i = 0; i < this.Elements.Count; i++)
            {
                (this.Elements[i] as FrameworkElement).DataContext = (this.Parent as FrameworkElement).DataContext;
            }
            Update();
        }
    }
}
