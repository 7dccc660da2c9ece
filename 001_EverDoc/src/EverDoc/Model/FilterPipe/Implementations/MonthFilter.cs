using System.Collections.Generic;
using System.Linq;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.Model.FilterPipe.Implementations;

/// <summary>
/// Keeps the documents created in the given month (1 to 12) of any year.
/// </summary>
public sealed class MonthFilter : IFilter<DocumentViewModel>
{
    public object FilterParameters { get; set; }

    public string Name => "Month: ";

    public IEnumerable<DocumentViewModel> Filter(IEnumerable<DocumentViewModel> list)
    {
        return FilterParameters is int month ? list.Where(dvm => dvm.CreatedAt.Month == month) : list;
    }

    public override string ToString() => FilterParameters?.ToString();
}
