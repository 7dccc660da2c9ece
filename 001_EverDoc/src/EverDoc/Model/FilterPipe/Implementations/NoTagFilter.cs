/*
 * Keeps documents without tags, counting a null Tags collection (tags never initialized) as having
 * none.
 */
using System.Collections.Generic;
using System.Linq;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.Model.FilterPipe.Implementations;

/// <summary>
/// Keeps the documents that carry no keyword.
/// </summary>
public sealed class NoTagFilter : IFilter<DocumentViewModel>
{
    public object FilterParameters { get; set; }

    public string Name => "No tag";

    public IEnumerable<DocumentViewModel> Filter(IEnumerable<DocumentViewModel> list)
    {
        return list.Where(dvm => dvm.Document.Tags == null || !dvm.Document.Tags.Any());
    }

    /// <summary>
    /// This filter takes no parameters, so its text is just the fixed Name.
    /// </summary>
    public override string ToString() => Name;
}
