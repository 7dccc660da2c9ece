// Stand-in for AbLanguage.Interface.ILanguage of the maker's AbLanguage library: the texts of the
// selected language.
using System;
using AbLanguage.Model;

namespace AbLanguage.Interface
{
    public interface ILanguage
    {
        event Action<LanguageMeta> LanguageChanged;

        LanguageMeta SelectedLanguage { get; }

        bool IsGermanSelected { get; }

        string GetTranslation(string key);
    }
}
