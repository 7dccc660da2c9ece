using EverDoc.ViewModel.ViewModels;

namespace EverDoc.Model.Messages
{
    /// <summary>
    /// Opens the detail view of the document.
    /// </summary>
    public class ShowDocument
    {
        public DocumentViewModel DocumentViewModel { get; }

        public ShowDocument(DocumentViewModel documentViewModel)
        {
            DocumentViewModel = documentViewModel;
        }
    }
}
