// Stand-in for the Tesseract OCR engine (Tesseract library, not served; the engine and its
// language data can't be had here). It takes images as the real engine does but recognises no
// text: every page it gives back reads as empty text.
using System;
using System.Drawing;

namespace Tesseract
{
    public class TesseractEngine
    {
        /// <summary>
        /// dataPath is the folder of the language data and language the languages joined with '+'
        /// (e.g. "eng+deu"); the stand-in reads no data.
        /// </summary>
        public TesseractEngine(string dataPath, string language)
        {
        }

        /// <summary>
        /// Recognises one image. The page is disposed before the engine is given the next one.
        /// </summary>
        public Page Process(Bitmap image)
        {
            return new Page();
        }
    }

    public class Page : IDisposable
    {
        internal Page()
        {
        }

        public string GetText()
        {
            return string.Empty;
        }

        public void Dispose()
        {
        }
    }
}
