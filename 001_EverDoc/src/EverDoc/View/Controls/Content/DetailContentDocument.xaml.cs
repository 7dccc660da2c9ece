using System.Windows;
using System.Windows.Controls;
using EverDoc.Helpers;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.View.Controls.Content {
    /// <inheritdoc cref="UserControl" />
    /// <summary>
    /// A user control which shows a document with placed fields
    /// and other useful things
    /// </summary>
    public partial class DetailContentDocument {
        /// <summary>
        /// The ctor
        /// </summary>
        public DetailContentDocument() {
            LanguageHelper.BindToCurrentCultureInfo(this);
            InitializeComponent();
            // Unloaded can fire more than once. The viewer is released only when the data context
            // is a DetailContentDocumentViewModel.
            Unloaded += (sender, args) => (DataContext as DetailContentDocumentViewModel)?.DisposeViewer();
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so the typed password goes to the document here; the OK
        /// command then opens the document with it.
        /// </summary>
        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e) {
            if (DataContext is DetailContentDocumentViewModel { DocumentViewModel: { } document }) {
                document.Password = ((PasswordBox)sender).Password;
            }
        }
    }
}
