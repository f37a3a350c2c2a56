/*
 * Holds any object in a bindable Data dependency property on a Freezable, so it can sit in
 * resources and pass data to bindings that cannot reach the data context directly.
 */
using System.Windows;

namespace AppearanceElementsApp.UI.Views.AesthetixDeviceView
{
    public class BindingProxy : Freezable
    {
        #region Overrides of Freezable

        /// <summary>
        /// Freezable needs this factory to create copies; a new proxy starts with Data null.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #endregion

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof (object), typeof (BindingProxy), new UIPropertyMetadata(null));

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
    }
}
