/*
 * Brings an item of an items control into view even when virtualization has not yet created its
 * container. An existing container is brought into view directly. Otherwise the item's index is
 * used to scroll a ListBox, or the items host panel, so the container gets generated, and it is
 * then looked up again. Failures are logged rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AbLog.Commons.Interfaces;

namespace EverDoc.Helpers;

/// <summary>
/// Scrolls an item of a virtualizing items control into view. Its container may not exist yet,
/// so the item is first brought into view through the panel by index and then exactly.
/// </summary>
public static class VirtualizedItemsControlHelper
{
    public static void VirtualizedScrollIntoView(this ItemsControl itemsControl, IAbLog log, object item)
    {
        if (itemsControl == null || item == null)
        {
            return;
        }

        try
        {
            if (itemsControl.ItemContainerGenerator.ContainerFromItem(item) is not FrameworkElement container)
            {
                // IndexOf gives -1 for an item that is not in Items, so there is no position to
                // scroll to and nothing happens.
                int index = itemsControl.Items.IndexOf(item);
                if (index < 0)
                {
                    return;
                }

                if (itemsControl is ListBox listBox)
                {
                    listBox.ScrollIntoView(item);
                }
                else
                {
                    itemsControl.UpdateLayout();
                    var panel = FindItemsHost(itemsControl) as VirtualizingStackPanel;
                    // Only a VirtualizingStackPanel can scroll by index; any other host, or none
                    // found, leaves container null below so nothing is brought into view.
                    panel?.BringIndexIntoViewPublic(index);
                }

                container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            }

            container?.BringIntoView();
        }
        catch (Exception e)
        {
            log?.Error("Error while scrolling data source into view", e);
        }
    }

    /// <summary>
    /// Depth-first search of the visual tree for the first panel marked as items host; returns null
    /// when none exists.
    /// </summary>
    private static Panel FindItemsHost(DependencyObject parent)
    {
        for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is Panel panel && panel.IsItemsHost)
            {
                return panel;
            }

            var found = FindItemsHost(child);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
}
