using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace EverDoc.Helpers
{
    /// <summary>
    /// WPF formats bound dates and numbers in en-US unless told otherwise; views call this before
    /// InitializeComponent so that their bindings use the culture the program runs in.
    /// </summary>
    public static class LanguageHelper
    {
        public static void BindToCurrentCultureInfo(FrameworkElement element)
        {
            element.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
        }
    }
}
