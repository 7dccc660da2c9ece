/*
 * Keeps documents whose creation time falls in the year given as an int parameter; a missing or
 * non-int parameter returns the list unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.Model.FilterPipe.Implementations;

/// <summary>
/// Keeps the documents created in the given year.
/// </summary>
public sealed class YearFilter : IFilter<DocumentViewModel>
{
    public object FilterParameters { get; set; }

    public string Name => "Year: ";

    public IEnumerable<DocumentViewModel> Filter(IEnumerable<DocumentViewModel> list)
    {
        return FilterParameters is int year ? list.Where(dvm => dvm.CreatedAt.Year == year) : list;
    }

    /// <summary>
    /// Shows the year, or null when no parameter is set.
    /// </summary>
    public override string ToString() => FilterParameters?.ToString();
}
