/*
 * Pairs a DocumentType with a Checked flag so a view can bind to it as one selectable entry, for
 * example in a type filter list. Both setters raise PropertyChanged with the caller's property
 * name.
 */
using EverDoc.Annotations;
using EverDocCommons.Model.Enums;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EverDoc.Model
{
    public sealed class DocumentTypeFilterItem : INotifyPropertyChanged
    {
        private DocumentType _documentType;

        public DocumentType DocumentType
        {
            get => _documentType;
            set
            {
                _documentType = value;
                // This notifies on every set, even when the value is unchanged. CallerMemberName
                // fills in "DocumentType".
                OnPropertyChanged();
            }
        }

        private bool _checked;
        public bool Checked
        {
            get => _checked;
            set
            {
                _checked = value;
                OnPropertyChanged();
            }
        }

        public DocumentTypeFilterItem(DocumentType documentType, bool check)
        {
            DocumentType = documentType;
            // The constructor sets both values through the setters, but no handler can be attached
            // yet, so nothing observes these first notifications.
            Checked = check;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
