/*
 * A user control that opens a help article chosen by its DocumentId dependency property. When
 * clicked, OpenHelp turns that key into a document id and hands it to the help service taken from
 * the Ioc container. After the template is applied, the control searches its own visual tree for
 * the element named IconElement and keeps a reference to it. VisibilityChanged then uses that
 * reference to re-run the icon's Width and Height bindings whenever visibility changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using FontAwesome6.Svg;

using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;

using AppearanceElementsApp.Business.Services.Help;
using AppearanceElementsApp.Business.Settings;

namespace AppearanceElementsApp.UI.User_Controls.HelpButton
{
    /// <summary>
    /// Interaction logic for HelpButton.xaml
    /// </summary>
    public partial class HelpButton : UserControl
    {
        /// <summary>
        /// Backing store for DocumentId; when nothing is set in XAML or code, the key is
        /// HelpArticleKey.Default.
        /// </summary>
        public static readonly DependencyProperty DocumentIdProperty = DependencyProperty.Register(nameof(DocumentId), typeof(HelpArticleKey), typeof(HelpButton), new PropertyMetadata(HelpArticleKey.Default));

        /// <summary>
        /// Remains null until the deferred lookup in OnApplyTemplate finds a matching element, so
        /// every use goes through null-conditional access.
        /// </summary>
        private ImageAwesome _iconElement;

        public HelpArticleKey DocumentId
        {
            get { return (HelpArticleKey)GetValue(DocumentIdProperty); }
            set { SetValue(DocumentIdProperty, value); }
        }

        public HelpButton()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The search is queued at ContextIdle priority so that it runs after the template's
            // visual children have been created and laid out.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _iconElement = FindChild<ImageAwesome>(this, "IconElement");
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, Array.Empty<object>());
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first element of type TControl
        /// whose Name equals childName, or null when the parent is null or nothing matches.
        /// </summary>
        private static TControl? FindChild<TControl>(DependencyObject? parent, string childName) where TControl : DependencyObject
        {
            if (parent == null) return null;

            TControl? foundChild = null;
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is TControl childControl && (string)child.GetValue(FrameworkElement.NameProperty) == childName)
                {
                    foundChild = childControl;
                    break;
                }

                // Descends into this child's subtree before moving on to its next sibling, and
                // stops at the first hit found at any depth.
                foundChild = FindChild<TControl>(child, childName);
                if (foundChild != null)
                    break;
            }

            return foundChild;
        }

        private void OpenHelp(object sender, RoutedEventArgs e)
        {
            // The key is mapped to a document id through HelpArticles.GetDocId, and the service is
            // resolved again on every click.
            Ioc.Resolve<IHelpService>().ShowHelp(HelpArticles.GetDocId(DocumentId));
        }

        /// <summary>
        /// Forcing UpdateTarget makes the icon re-read its size bindings, whose sources may have
        /// settled only once the control became visible.
        /// </summary>
        private void VisibilityChanged(object? sender, DependencyPropertyChangedEventArgs e)
        {
            _iconElement?.GetBindingExpression(WidthProperty)?.UpdateTarget();
            _iconElement?.GetBindingExpression(HeightProperty)?.UpdateTarget();
        }
    }
}
