// Stand-in for AbLanguage.Model.LanguageMeta of the maker's AbLanguage library: one language.
using System.Globalization;

namespace AbLanguage.Model
{
    public class LanguageMeta
    {
        public LanguageMeta(CultureInfo cultureInfo)
        {
            CultureInfo = cultureInfo;
        }

        /// <summary>The culture name, e.g. "de-DE" or "pt-BR".</summary>
        public string LanguageName => CultureInfo.Name;

        public CultureInfo CultureInfo { get; }
    }
}
