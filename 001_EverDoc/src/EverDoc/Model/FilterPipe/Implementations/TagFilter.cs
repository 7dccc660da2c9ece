/*
 * Keeps documents carrying the tag whose Guid matches the TagViewModel parameter; any other
 * parameter lets the whole list through.
 */
using System.Collections.Generic;
using System.Linq;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.Model.FilterPipe.Implementations;

/// <summary>
/// Keeps the documents that carry the keyword given as a <see cref="TagViewModel"/>.
/// </summary>
public sealed class TagFilter : IFilter<DocumentViewModel>
{
    public object FilterParameters { get; set; }

    public string Name => "Tag: ";

    public IEnumerable<DocumentViewModel> Filter(IEnumerable<DocumentViewModel> list)
    {
        if (FilterParameters is not TagViewModel tagViewModel)
        {
            return list;
        }

        // Tags are compared by Guid, so a renamed tag or a separately loaded copy still matches;
        // documents whose Tags are null are dropped.
        return list.Where(dvm => dvm.Document.Tags != null && dvm.Document.Tags.Any(t => t.Guid == tagViewModel.Guid));
    }

    public override string ToString() => (FilterParameters as TagViewModel)?.Name;
}
