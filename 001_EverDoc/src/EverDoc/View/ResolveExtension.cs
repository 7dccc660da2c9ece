using System;
using System.Windows.Markup;
using Autofac;

namespace EverDoc.View
{
    /// <summary>
    /// Gives a view its view model from the application's container, e.g.
    /// <c>DataContext="{view:Resolve {x:Type vm:MainContentViewModel}}"</c>. Without a container
    /// (start-up failed) the view gets none.
    /// </summary>
    public sealed class ResolveExtension : MarkupExtension
    {
        private readonly Type _type;

        public ResolveExtension(Type type)
        {
            _type = type;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
            => App.DiContainer?.Resolve(_type);
    }
}
