// Stand-in for AbLanguage.Language of the maker's AbLanguage library. The selected language is the
// machine's UI language. The maker's translation files are not in the repository, so every key is
// answered with the key itself.
using System;
using System.Globalization;
using AbLanguage.Interface;
using AbLanguage.Model;

namespace AbLanguage
{
    public class Language : ILanguage
    {
        public Language()
        {
            SelectedLanguage = new LanguageMeta(CultureInfo.CurrentUICulture);
        }

        /// <summary>Raised when another language is selected.</summary>
        public event Action<LanguageMeta> LanguageChanged;

        public LanguageMeta SelectedLanguage { get; }

        public bool IsGermanSelected => SelectedLanguage.CultureInfo.TwoLetterISOLanguageName == "de";

        public string GetTranslation(string key)
        {
            return key;
        }
    }
}
