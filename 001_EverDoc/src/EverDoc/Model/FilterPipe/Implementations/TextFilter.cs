using System;
using System.Collections.Generic;
using System.Linq;
using EverDoc.Services;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.Model.FilterPipe.Implementations;

/// <summary>
/// Keeps the documents whose name holds every word of the search text or whose indexed text
/// matches it in the library index.
/// </summary>
public sealed class TextFilter : IFilter<DocumentViewModel>
{
    private readonly EverDocEnvironmentService _everDocEnvironmentService;

    public delegate TextFilter Factory(string filterParameters);

    public object FilterParameters { get; set; }

    public string Name => "Text: ";

    public TextFilter(EverDocEnvironmentService everDocEnvironmentService, string filterParameters)
    {
        _everDocEnvironmentService = everDocEnvironmentService;
        FilterParameters = filterParameters;
    }

    public IEnumerable<DocumentViewModel> Filter(IEnumerable<DocumentViewModel> list)
    {
        var text = FilterParameters?.ToString() ?? "";
        var words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        var foundPaths = FindInIndex(text);

        // Each document is kept at most once, whether the index, its name or both match.
        return list.Where(dvm => foundPaths.Contains(dvm.FullFilePath)
                                 || words.All(word => dvm.Name?.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0));
    }

    /// <summary>
    /// The index knows a document by the path it was indexed under; the library map holds the
    /// path it has now (after a rename or a move of the library).
    /// </summary>
    private HashSet<string> FindInIndex(string text)
    {
        var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var index = _everDocEnvironmentService?.LibraryIndex;
        if (index == null || string.IsNullOrWhiteSpace(text))
        {
            return paths;
        }

        foreach (var hit in index.FindDocuments(text))
        {
            paths.Add(_everDocEnvironmentService.LibraryMap?.GetPath(index.GetDocumentNumber(hit.FileName)) ?? hit.FileName);
        }

        return paths;
    }

    public override string ToString() => FilterParameters?.ToString();
}
