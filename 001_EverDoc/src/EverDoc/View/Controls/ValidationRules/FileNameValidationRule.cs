/*
 * Checks a file name typed for a scan. It must be a non-blank string without characters invalid in
 * file names, and the data source's folder must not already hold a file with that base name and
 * the chosen format's extension. FileNameValidationRuleWrapper carries the folder's view model and
 * the format as dependency properties. A ValidationRule is not a DependencyObject and cannot take
 * bindings itself, so the rule reads these values through its Wrapper. Validate calls IsValid,
 * which stores the message that Error then returns.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AbDefault;
using EverDocCommons.Model.Enums;
using EverDoc.ViewModel.ViewModels;
using ZetaLongPaths;
using System.IO;

namespace EverDoc.View.Controls.ValidationRules
{
    public class FileNameValidationRuleWrapper : DependencyObject
    {
        public static readonly DependencyProperty DataSourceViewModelProperty =
            DependencyProperty.Register("DataSourceViewModel", typeof(DataSourceViewModel), typeof(FileNameValidationRuleWrapper), new FrameworkPropertyMetadata(null));

        public DataSourceViewModel DataSourceViewModel
        {
            get { return (DataSourceViewModel)GetValue(DataSourceViewModelProperty); }
            set { SetValue(DataSourceViewModelProperty, value); }
        }

        public static readonly DependencyProperty ExtensionProperty =
            DependencyProperty.Register("Extension", typeof(ScanFileFormat), typeof(FileNameValidationRuleWrapper), new FrameworkPropertyMetadata(default(ScanFileFormat)));

        public ScanFileFormat Extension
        {
            get { return (ScanFileFormat)GetValue(ExtensionProperty); }
            set { SetValue(ExtensionProperty, value); }
        }
    }

    public class FileNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!IsValid(value))
            {
                return Error;
            }
            return Success;
        }

        /// <summary>
        /// Wrapper must be set before validation runs. The extension is the format enum member's
        /// name in lower case. ErrorMessage is overwritten on each call and is null on success.
        /// </summary>
        public bool IsValid(object value, CultureInfo cultureInfo = null)
        {
            bool isValid = IsValid(value, Wrapper.DataSourceViewModel?.Folder, Wrapper.Extension.ToString().ToLower(), out string errorMessage);
            ErrorMessage = errorMessage;
            return isValid;
        }        

        /// <summary>
        /// Built from ErrorMessage as left by the last IsValid call, so it only has meaning after
        /// one.
        /// </summary>
        public ValidationResult Error
        {
            get
            {
                return new ValidationResult(false, ErrorMessage);
            }
        }
        public ValidationResult Success
        {
            get
            {
                return new ValidationResult(true, null);
            }
        }
        public string ErrorMessage { get; set; }

        public FileNameValidationRuleWrapper Wrapper { get; set; }

        /// <summary>
        /// A value that is not a string fails with a null message. The name's own extension is
        /// replaced before the existence check: "scan.txt" with extension "pdf" looks for scan.pdf
        /// in folder, and "a.b.pdf" looks for a.b.pdf.
        /// </summary>
        public static bool IsValid(object value, string folder, string extension, out string errorMessage)
        {
            errorMessage = null;

            if (!(value is string))
            {
                return false;
            }

            string filename = value.ToString();

            if (string.IsNullOrWhiteSpace(filename))
            {
                errorMessage = AbstractApplication.Language.GetTranslation("EverDoc.ScanValidationError1");
                return false;
            }

            // Blank names and names with invalid characters share the same message key.
            char[] invalidChars = Path.GetInvalidFileNameChars();
            if (filename.ToCharArray().Any(c => invalidChars.Contains(c)))
            {
                errorMessage = AbstractApplication.Language.GetTranslation("EverDoc.ScanValidationError1");
                return false;
            }

            // Only the folder passed in is checked, so a file of the same base name with a
            // different extension does not count.
            if (ZlpIOHelper.FileExists(ZlpPathHelper.Combine(folder, ZlpPathHelper.GetFileNameWithoutExtension(filename) + "." + extension)))
            {
                errorMessage = AbstractApplication.Language.GetTranslation("EverDoc.ScanValidationError2");
                return false;
            }

            return true;
        }
    }
}
