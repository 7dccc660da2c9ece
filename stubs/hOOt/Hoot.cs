// Stand-in for hOOt's Hoot (hOOt full-text index library, not served): a word index of documents,
// kept in the index folder as "<file name>.json". Each indexed document gets the next number;
// numbers are never given twice. A removed document is gone from searches at once, and optimising
// drops its numbers from the word lists. Words are runs of letters and digits, compared without
// case; paths are compared without case, as on Windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace hOOt
{
    public class Hoot
    {
        private static readonly Regex _word = new Regex(@"[\p{L}\p{N}]+");

        private readonly object _lock = new object();
        private readonly string _file;
        private readonly Store _store;
        private bool _changedSinceOptimize;

        /// <summary>Opens the index saved in the folder under the file name, or starts an empty
        /// one. The folder is made when missing.</summary>
        /// <param name="docMode">Always true with the callers: the index holds documents, the one
        /// mode here.</param>
        public Hoot(string indexPath, string fileName, bool docMode)
        {
            Directory.CreateDirectory(indexPath);
            _file = Path.Combine(indexPath, fileName + ".json");
            _store = File.Exists(_file)
                ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(_file))
                : new Store();
        }

        /// <summary>True once documents were indexed or removed since the last optimisation.</summary>
        public bool IsReadyToOptimize
        {
            get { lock (_lock) return _changedSinceOptimize; }
        }

        /// <summary>Indexes the document's words under a new number and returns it. An earlier
        /// number of the same file stays searchable until it is removed, or is removed here when
        /// deleteOld is set.</summary>
        public int Index(Document doc, bool deleteOld)
        {
            lock (_lock)
            {
                if (deleteOld)
                {
                    RemoveNumbers(NumbersOf(doc.FileName));
                }

                int number = _store.NextNumber++;
                _store.Documents.Add(number, doc.FileName);
                foreach (var word in Words(doc.Text))
                {
                    if (!_store.Words.TryGetValue(word, out var numbers))
                    {
                        _store.Words.Add(word, numbers = new HashSet<int>());
                    }
                    numbers.Add(number);
                }
                _changedSinceOptimize = true;
                return number;
            }
        }

        /// <summary>The newest number of the file, -1 when it is not in the index.</summary>
        public int GetDocumentNumber(string fileName)
        {
            lock (_lock)
            {
                var numbers = NumbersOf(fileName);
                return numbers.Count == 0 ? -1 : numbers.Max();
            }
        }

        /// <summary>Removes every number of the file; false when it was not in the index.</summary>
        public bool RemoveDocument(string fileName)
        {
            lock (_lock)
            {
                return RemoveNumbers(NumbersOf(fileName));
            }
        }

        /// <summary>False when the number is not in the index.</summary>
        public bool RemoveDocument(int number)
        {
            lock (_lock)
            {
                return RemoveNumbers(new List<int> { number });
            }
        }

        /// <summary>The documents that hold every word of the query, by number; none for a query
        /// without words.</summary>
        public IEnumerable<Document> FindDocuments(string query)
        {
            lock (_lock)
            {
                IEnumerable<int> found = null;
                foreach (var word in Words(query))
                {
                    var numbers = _store.Words.TryGetValue(word, out var n) ? n : Enumerable.Empty<int>();
                    found = found == null ? numbers.ToList() : found.Intersect(numbers).ToList();
                }
                return (found ?? Enumerable.Empty<int>())
                    .Where(_store.Documents.ContainsKey)
                    .OrderBy(number => number)
                    .Select(number => new Document(_store.Documents[number]))
                    .ToList();
            }
        }

        /// <summary>Drops removed documents' numbers and words no document holds any more.</summary>
        public void OptimizeIndex()
        {
            lock (_lock)
            {
                foreach (var entry in _store.Words.ToList())
                {
                    entry.Value.RemoveWhere(number => !_store.Documents.ContainsKey(number));
                    if (entry.Value.Count == 0)
                    {
                        _store.Words.Remove(entry.Key);
                    }
                }
                _changedSinceOptimize = false;
            }
        }

        /// <summary>Writes the index to its file.</summary>
        public void Save()
        {
            lock (_lock)
            {
                File.WriteAllText(_file, JsonConvert.SerializeObject(_store));
            }
        }

        public void OptimizeIndexAndSave()
        {
            lock (_lock)
            {
                OptimizeIndex();
                Save();
            }
        }

        private List<int> NumbersOf(string fileName)
        {
            return _store.Documents.Where(d => string.Equals(d.Value, fileName, StringComparison.OrdinalIgnoreCase))
                .Select(d => d.Key).ToList();
        }

        private bool RemoveNumbers(List<int> numbers)
        {
            bool removed = false;
            foreach (var number in numbers)
            {
                removed |= _store.Documents.Remove(number);
            }
            _changedSinceOptimize |= removed;
            return removed;
        }

        private static IEnumerable<string> Words(string text)
        {
            return text == null
                ? Enumerable.Empty<string>()
                : _word.Matches(text).Cast<Match>().Select(m => m.Value.ToLowerInvariant()).Distinct();
        }

        /// <summary>What is saved: the next number, the documents by number and the numbers by
        /// word.</summary>
        private sealed class Store
        {
            public int NextNumber { get; set; }
            public Dictionary<int, string> Documents { get; set; } = new Dictionary<int, string>();
            public Dictionary<string, HashSet<int>> Words { get; set; } = new Dictionary<string, HashSet<int>>();
        }
    }
}
