/*
 * Checks a proposed file name for WPF bindings. The name must be a non-blank string with no
 * characters that file names forbid, and folder plus name plus extension must not already exist.
 * The instance methods take the folder and extension from Wrapper, store the localized message in
 * ErrorMessage and turn the outcome into a ValidationResult. The static IsValid runs the checks
 * and can be called without a binding.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.IO;
using AbSettings;
using ZetaLongPaths;

namespace Everdoc.Controls.ValidationRules
{
    public class FileNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!IsValid(value))
                return Error;

            return Success;
        }

        public bool IsValid(object value, CultureInfo cultureInfo = null)
        {
            string errorMessage;
            var result = IsValid(value, Wrapper.DataSourceViewModel.Folder, Wrapper.Extension.ToString().ToLower(), out errorMessage);
            ErrorMessage = errorMessage;
            return result;
        }

        public ValidationResult Error
        {
            get { return new ValidationResult(false, ErrorMessage); }
        }

        public ValidationResult Success
        {
            get { return new ValidationResult(true, null); }
        }

        public  string ErrorMessage
        {
            get; set;
        }

        public FileNameValidationRuleWrapper Wrapper { get; set; }

        public static bool IsValid(object value, string folder, string extension, out string errorMessage)
        {
            errorMessage = null;
            // A non-string value fails without a message, so Error then carries a null message.
            if (!(value is string))
                return false;

            var text = value.ToString();
            if (string.IsNullOrWhiteSpace(text))
            {
                errorMessage = G.Language.GetEntry("ScanValidationError1");
                return false;
            }

            //Contains Invalid chars => NotValid!
            if (text.ToCharArray().Any(x => Path.GetInvalidFileNameChars().Contains(x)))
            {
                errorMessage = G.Language.GetEntry("ScanValidationError1");
                return false;
            }

            //File exists => NotValid!
            if (ZlpIOHelper.FileExists(ZlpPathHelper.Combine(folder, Path.GetFileNameWithoutExtension(text) + "." + extension)))
            {
                errorMessage = G.Language.GetEntry("ScanValidationError2");
                return false;
            }

            return true;
        }
    }
}
