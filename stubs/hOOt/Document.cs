// Stand-in for hOOt's Document (hOOt full-text index library, not served): a file and the text
// to index for it; the index's search hands documents back by file name.
using ZetaLongPaths;

namespace hOOt
{
    public class Document
    {
        /// <summary>The text may be null: the file is then indexed without words.</summary>
        public Document(ZlpFileInfo file, string text)
        {
            FileName = file.FullName;
            Text = text;
        }

        internal Document(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>The file's full path.</summary>
        public string FileName { get; }

        internal string Text { get; }
    }
}
