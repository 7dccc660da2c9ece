/*
 * Filters documents by a search text, joining hits from the library's full-text index with
 * documents whose title contains the text; it takes part in the filter pipe as an
 * IFilter<Document>.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Everdoc.Utils.FilterPipe.Implementations
{
    class Titlefilter : IFilter<Models.Document>
    {
        public List<Models.Document> Filter(List<Models.Document> list)
        {
            var ergebnis = new List<Models.Document>();
            // Each index hit is matched to a document of the input list by comparing FullFilePath
            // with the hit's FileName, so hits outside the list are dropped; FilterParameters must
            // be non-null, as ToString is called on it here and below.
            foreach (var doc in Environment.EverdocEnvironment.Instance.LibraryIndex.FindDocuments(FilterParameters.ToString()))
            {
                ergebnis.AddRange(list.Where(x => x.FullFilePath == doc.FileName).ToList());
            }
            // Title matching ignores case by lowering both sides, so "Rech" finds "Rechnung 2" as
            // well as "RECHNUNG".
            ergebnis.AddRange(list.Where(x => x.Name.ToLower().Contains(FilterParameters.ToString().ToLower())));
            // A document found both by the index and by title, or by several index hits, is kept once.
            return ergebnis.Distinct().ToList();
        }

        public object FilterParameters
        {
            get;
            set;
        }

        public string Name
        {
            get
            {
                // Label shown before the filter text where the filter is listed.
                return "Titel: ";
            }
        }
        public override string ToString()
        {
            return FilterParameters.ToString();
        }
    }
}
