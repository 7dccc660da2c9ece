using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.Helpers;

/// <summary>
/// Keeps a pair of tag pick lists (still available / already chosen) in step with the global tag
/// list: a new tag becomes available, a deleted tag leaves both lists, and a reset makes every
/// tag that is not chosen available again.
/// </summary>
public static class TagCollectionHelper
{
    public static void TagCollectionChanged(object sender, NotifyCollectionChangedEventArgs e, EverDocViewModel everDocViewModel,
        ObservableCollection<TagViewModel> availableTagViewModels, ObservableCollection<TagViewModel> chosenTagViewModels)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (TagViewModel tagViewModel in e.NewItems ?? new TagViewModel[0])
                {
                    if (!availableTagViewModels.Contains(tagViewModel) && !chosenTagViewModels.Contains(tagViewModel))
                    {
                        availableTagViewModels.Add(tagViewModel);
                    }
                }
                break;

            case NotifyCollectionChangedAction.Remove:
                foreach (TagViewModel tagViewModel in e.OldItems ?? new TagViewModel[0])
                {
                    availableTagViewModels.Remove(tagViewModel);
                    chosenTagViewModels.Remove(tagViewModel);
                }
                break;

            case NotifyCollectionChangedAction.Reset:
                availableTagViewModels.Clear();
                foreach (var tagViewModel in everDocViewModel.TagViewModels.Except(chosenTagViewModels))
                {
                    availableTagViewModels.Add(tagViewModel);
                }
                break;
        }
    }
}
