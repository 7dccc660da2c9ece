/*
 * One stage of a filter pipe that drops documents whose type is in the parameter set.
 */
using System.Collections.Generic;
using System.Linq;
using EverDoc.ViewModel.ViewModels;
using EverDocCommons.Model.Enums;

namespace EverDoc.Model.FilterPipe.Implementations;

/// <summary>
/// Leaves out the documents whose type is among the given (unchecked) document types.
/// </summary>
public sealed class DocumentTypeFilter : IFilter<DocumentViewModel>
{
    public object FilterParameters { get; set; }

    public string Name => "Type: ";

    public IEnumerable<DocumentViewModel> Filter(IEnumerable<DocumentViewModel> list)
    {
        // A parameter that is null or not a DocumentType sequence gives an empty set, so every
        // document passes; the HashSet makes each lookup constant time.
        var excludedTypes = new HashSet<DocumentType>(FilterParameters as IEnumerable<DocumentType> ?? Enumerable.Empty<DocumentType>());
        return list.Where(dvm => !excludedTypes.Contains(dvm.Type));
    }

    public override string ToString() => string.Join(", ", FilterParameters as IEnumerable<DocumentType> ?? Enumerable.Empty<DocumentType>());
}
