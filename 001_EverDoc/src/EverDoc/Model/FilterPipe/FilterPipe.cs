using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EverDoc.Model.FilterPipe;

/// <summary>
/// An ordered set of filters; a list passes through each filter in turn, so every filter narrows
/// what the ones before it let through.
/// </summary>
public sealed class FilterPipe<T>
{
    private readonly List<T> _items;

    public ObservableCollection<IFilter<T>> Filters { get; } = new();

    public FilterPipe(List<T> items)
    {
        _items = items;
    }

    public void AddFilter(IFilter<T> filter)
    {
        Filters.Add(filter);
    }

    public void RemoveFilter(IFilter<T> filter)
    {
        Filters.Remove(filter);
    }

    public void RemoveFilters()
    {
        Filters.Clear();
    }

    /// <summary>
    /// Runs the given list (or the pipe's own) through a snapshot of the filters, so a filter
    /// added or removed meanwhile does not break the pass.
    /// </summary>
    public IEnumerable<T> Filter(IEnumerable<T> list = null)
    {
        return Filters.ToArray().Aggregate(list ?? _items, (current, filter) => filter.Filter(current).ToList());
    }
}
