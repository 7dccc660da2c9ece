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
    [MarkupExtensionReturnType(typeof(object))]
    public sealed class ResolveExtension : MarkupExtension
    {
        public ResolveExtension()
        {
        }

        public ResolveExtension(Type type)
        {
            Type = type;
        }

        [ConstructorArgument("type")]
        public Type Type { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
            => App.DiContainer?.Resolve(Type);
    }
}
