using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Everdoc.Models;
using Everdoc.Utils;
using Everdoc.ViewModels.Commands;

namespace Everdoc.ViewModels
{
    /// <summary>
    /// Keeps the tags attached in the add-keywords panel apart from the remaining available ones; a
    /// tag is meant to sit in only one of the two lists.
    /// </summary>
    public class AddKeyWordsPanelViewModel : ViewModelBase
    {
        private readonly EverDocBaseViewModel _everDocBaseViewModel;

        public ICommand RemoveTagCommand { get; set; }

        public ObservableCollection<TagViewModel> AvailableTagItems { get; set; }
        public ObservableCollection<TagViewModel> AttachedTagItems { get; set; }

        private string _selectedTagItem;
        public string SelectedTagItem
        {
            get { return _selectedTagItem; }
            set
            {
                _selectedTagItem = value;

                //check that the tag is not already attached (user has to select from the items in the combobox, but can be written in as well)
                if (_selectedTagItem != null && !AttachedTagItems.Any(x => x.Name.Equals(_selectedTagItem)))
                {
                    //check that this item is in the list of available tags first
                    var chosenTag = AvailableTagItems.FirstOrDefault(x => x.Name.Equals(_selectedTagItem));
                    if (chosenTag != null)
                    {
                        AttachedTagItems.Add(chosenTag);
                        AvailableTagItems.Remove(chosenTag);
                    }
                    else
                    {
                        //if the user wrote some text in the textbox manually we create a new tag
                        if (!string.IsNullOrWhiteSpace(_selectedTagItem))
                        {
                            var tag = new Tag(_selectedTagItem);
                            App.EverdocEnvironment.AddTag(tag);
                            AttachedTagItems.Add(new TagViewModel(tag));
                        }

                        //update the usage count of all items
                        _everDocBaseViewModel.RefreshTagCounts();
                    }

                    //reset the text in the textbox
                    _selectedTagItem = null;
                }
            }
        }

        public AddKeyWordsPanelViewModel(EverDocBaseViewModel everDocBaseViewModel)
        {
            _everDocBaseViewModel = everDocBaseViewModel;
            AttachedTagItems = new ObservableCollection<TagViewModel>();
            // A copy of the shared tag list; from then on the handler below keeps it up to date.
            AvailableTagItems = new ObservableCollection<TagViewModel>(_everDocBaseViewModel.TagViewModels);
            RemoveTagCommand = new RelayCommand(RemoveTag);

            //take over changes in the collection to the available items
            _everDocBaseViewModel.TagViewModels.CollectionChanged += (s, e) => TagCollectionHelper.TagCollectionChanged(s, e, AvailableTagItems, AttachedTagItems);
        }

        /// <summary>
        /// Moves the tag back to the available list; anything that is not a TagViewModel is
        /// ignored.
        /// </summary>
        public void RemoveTag(object obj)
        {
            var tag = obj as TagViewModel;
            if (tag == null) return;

            AttachedTagItems.Remove(tag);
            AvailableTagItems.Add(tag);
        }
    }
}
