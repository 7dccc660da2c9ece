/*
 * Backs the keyword panel by moving tag view models between an available list and an attached
 * list. Assigning SelectedTagItem attaches an existing tag found by name, or creates and stores a
 * new tag when no available tag matches; RemoveTag moves a tag back to available. Changes to the
 * global tag collection are forwarded to both lists through TagCollectionHelper, and the bulk
 * keyword command reads AttachedTagItems after OK.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using AbCommons.Commands;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Database;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDoc.Services;

namespace EverDoc.ViewModel.ViewModels
{
	public sealed class AddKeyWordsPanelViewModel : EverDocBaseViewModel
	{
		private readonly EverDocViewModel _everDocViewModel;
		private readonly EverDocEnvironmentService _everDocEnvironmentService;

		private string _selectedTagItem;

		public ObservableCollection<TagViewModel> AvailableTagItems { get; set; }
		public ObservableCollection<TagViewModel> AttachedTagItems { get; set; }

		public ICommand RemoveTagCommand { get; set; }

		public string SelectedTagItem
		{
			get => _selectedTagItem;
			set
			{
				_selectedTagItem = value;
				// Null and already-attached names do nothing, and in that case the field keeps the
				// assigned value.
				if (_selectedTagItem != null && !AttachedTagItems.Any(x => x.Name.Equals(_selectedTagItem)))
				{
					var availableViewModel = AvailableTagItems.FirstOrDefault(x => x.Name.Equals(_selectedTagItem));
					if (availableViewModel != null)
					{
						AttachedTagItems.Add(availableViewModel);
						// Remove item from Available
						AvailableTagItems.Remove(availableViewModel);
					}
					else
					{
						// A blank or whitespace name creates no tag, but tag counts are still
						// refreshed.
						if (!String.IsNullOrWhiteSpace(_selectedTagItem))
						{
							// We need to create a new tag and add it to the db
							var tag = new Tag(_selectedTagItem);
							_everDocEnvironmentService.AddTag(tag);
							AttachedTagItems.Add(new TagViewModel(_log, _messageHub, tag));
						}
						_everDocViewModel.RefreshTagCounts();
					}
					// Reset so the same name can be entered again; no change notification is
					// raised.
					_selectedTagItem = null;
				}
			}
		}

		public AddKeyWordsPanelViewModel(IAbLog log, IMessageHub messageHub, EverDocViewModel everDocViewModel, EverDocEnvironmentService everDocEnvironmentService) : base(log, messageHub)
		{
			_everDocViewModel = everDocViewModel;
			_everDocEnvironmentService = everDocEnvironmentService;
			// The lambda reads AvailableTagItems and AttachedTagItems when it runs, not when it is
			// subscribed, so it sees the collections assigned on the next two lines.
			_everDocViewModel.TagViewModels.CollectionChanged += (s, e) => TagCollectionHelper.TagCollectionChanged(s, e, _everDocViewModel, AvailableTagItems, AttachedTagItems);
			AttachedTagItems = new ObservableCollection<TagViewModel>();
			// A separate copy of the global tags, so every tag starts as available.
			AvailableTagItems = new ObservableCollection<TagViewModel>(_everDocViewModel.TagViewModels);
			RemoveTagCommand = new RelayCommand(RemoveTag);
		}

		public void RemoveTag(object obj)
		{
			// Arguments that are not a TagViewModel are ignored. A removed tag is appended to the
			// end of the available list, not returned to its old position.
			if (!(obj is TagViewModel attachedViewModel))
			{
				return;
			}
			_log?.Info($"<RemoveTagCommand> [{attachedViewModel.Name}]");
			AttachedTagItems.Remove(attachedViewModel);
			AvailableTagItems.Add(attachedViewModel);
		}
	}
}
