/*
 * Lists the dependency properties that WPF type descriptors report for an object, either all of
 * them or only the attached ones, and lists the Binding objects set as local values on a
 * DependencyObject. The two property methods use the same TypeDescriptor query and differ only in
 * their final filter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Everdoc.Utils
{
    public static class DependencyPropertyHelper
    {
        public static IList<DependencyProperty> GetAttachedProperties(object element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }


            // The SetValues, UnsetValues and Valid filter makes WPF's descriptor provider include
            // attached properties. FromProperty returns null for plain CLR properties, so those
            // are filtered out before IsAttached is read.
            return TypeDescriptor
                .GetProperties(element, new[]
                {
                    new PropertyFilterAttribute(
                        PropertyFilterOptions.SetValues |
                        PropertyFilterOptions.UnsetValues |
                        PropertyFilterOptions.Valid)
                })
                .Cast<PropertyDescriptor>()
                .Select(pd => DependencyPropertyDescriptor.FromProperty(pd))
                .Where(dpd => dpd != null && dpd.IsAttached)
                .Select(dpd => dpd.DependencyProperty)
                .ToList();
        }

        public static IList<DependencyProperty> GetProperties(object element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }


            // Same query as GetAttachedProperties without the IsAttached test, so both ordinary
            // and attached dependency properties are returned.
            return TypeDescriptor
                .GetProperties(element, new[]
                {
                    new PropertyFilterAttribute(
                        PropertyFilterOptions.SetValues |
                        PropertyFilterOptions.UnsetValues |
                        PropertyFilterOptions.Valid)
                })
                .Cast<PropertyDescriptor>()
                .Select(pd => DependencyPropertyDescriptor.FromProperty(pd))
                .Where(dpd => dpd != null)
                .Select(dpd => dpd.DependencyProperty)
                .ToList();
        }

        /// <summary> 
        /// Enumerates bindings on the specified element. 
        /// </summary> 
        public static IEnumerable<Binding> EnumerateBindings(DependencyObject element)
        {
            // Because the method is an iterator, this null check runs on the first MoveNext and
            // not when the method is called.
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }

            var enumerator = element.GetLocalValueEnumerator();
            while (enumerator.MoveNext())
            {
                var entry = enumerator.Current;
                // Only local values are visited. A MultiBinding or PriorityBinding yields a
                // different expression type, so the type test skips it.
                if (BindingOperations.IsDataBound(element, entry.Property)
                    && entry.Value is BindingExpression expr)
                {
                    yield return expr.ParentBinding;
                }
            }
        }
    }
}
