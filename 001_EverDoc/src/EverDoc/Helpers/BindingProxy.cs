/*
 * Holds one object in a Freezable's Data dependency property. CreateInstanceCore supplies the
 * blank instance that WPF needs when it clones the proxy.
 */
using System.Windows;

namespace EverDoc.Helpers
{
    public sealed class BindingProxy : Freezable
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(nameof(Data), typeof(object), typeof(BindingProxy), new PropertyMetadata(default));

        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
    }
}
