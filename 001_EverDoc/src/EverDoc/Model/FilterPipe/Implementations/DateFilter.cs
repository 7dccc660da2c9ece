using System;
using System.Collections.Generic;
using System.Linq;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.Model.FilterPipe.Implementations;

/// <summary>
/// Keeps the documents created between two days, both included; the parameters are a list of a
/// start and an end day, either of which may be null for an open end.
/// </summary>
public sealed class DateFilter : IFilter<DocumentViewModel>
{
    public object FilterParameters { get; set; }

    public string Name => "Date: ";

    public IEnumerable<DocumentViewModel> Filter(IEnumerable<DocumentViewModel> list)
    {
        var range = (FilterParameters as IList<DateTime?>) ?? new List<DateTime?>();
        DateTime? from = range.Count > 0 ? range[0]?.Date : null;
        DateTime? to = range.Count > 1 ? range[1]?.Date : null;

        return list.Where(dvm => (from == null || dvm.CreatedAt.Date >= from) && (to == null || dvm.CreatedAt.Date <= to));
    }

    public override string ToString() => string.Join(" - ", (FilterParameters as IList<DateTime?>)?.Select(d => d?.ToShortDateString()) ?? Enumerable.Empty<string>());
}
