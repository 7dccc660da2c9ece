/*
 * Wraps a Tag model for binding: its read-only properties read straight through to the tag, and
 * each command publishes a message on the shared hub rather than changing the tag itself. Equality
 * and hashing go by Guid while ordering goes by Name, so two different tags with the same name
 * compare as 0 yet are not equal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AbCommons.Commands;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Model;
using EverDoc.Model.Messages;

namespace EverDoc.ViewModel.ViewModels {
    public sealed class TagViewModel: EverDocBaseViewModel, IComparable, IEquatable<TagViewModel> {
        public readonly Tag Tag;

        public int UsageCount => Tag.UsageCount;

        public string Guid => this.Tag.Guid;

        public string Name => this.Tag.Name;

        public string Color => this.Tag.Color;

        public ICommand DeleteTagCommand { get; }

        public ICommand RenameTagCommand { get; }

        public ICommand ChangeTagColorCommand { get; }

        public ICommand RemoveTagFilterCommand { get; }

        public ICommand RemoveTagFromNewDataSourceCommand { get; }

        public ICommand DeleteTagFromDocumentCommand { get; }

        public TagViewModel(IAbLog log, IMessageHub messageHub, Tag tag) : base(log, messageHub) {
            this.Tag = tag;
            // Re-raises every tag property change under the same name, which refreshes bindings on
            // UsageCount, Name and Color since they hold no state of their own.
            Tag.PropertyChanged += (sender, args) => {
                this.InvokePropertyChanged(args.PropertyName);
            };

            DeleteTagCommand = new RelayCommand(DeleteTag);
            DeleteTagFromDocumentCommand = new RelayCommand(DeleteTagFromDocument);
            RenameTagCommand = new RelayCommand(RenameTag);
            ChangeTagColorCommand = new RelayCommand(ChangeTagColor);
            RemoveTagFilterCommand = new RelayCommand(RemoveTagFilter);
            RemoveTagFromNewDataSourceCommand = new RelayCommand(RemoveTagFromNewDataSource);
        }

        private void ChangeTagColor(object obj) {
            // A non-string or empty argument does nothing.
            if (obj is string s && !string.IsNullOrEmpty(s)) {
                _messageHub.Publish(new ChangeTagColor(this, s));
                // Color is read from the tag, so bindings show the new colour only if the tag has
                // been updated by the time they read it.
                InvokePropertyChanged(nameof(Color));
            }
        }

        private void DeleteTag(object obj) {
            // Unlike the other commands, this message carries the Tag model, not this view model.
            _messageHub.Publish(new DeleteTag(Tag));
        }

        private void RemoveTagFilter(object obj) {
            _messageHub.Publish(new RemoveTagFilter(this));
        }

        private void RemoveTagFromNewDataSource(object obj) {
            _messageHub.Publish(new RemoveTagFromNewDataSource(this));
        }

        private void DeleteTagFromDocument(object obj) {
            _messageHub.Publish(new RemoveTagFromDocument(this));
        }
        private void RenameTag(object obj) {
            // Whitespace-only names are ignored, while colours reject only null or empty values.
            // The keyword settings control passes { tag view model, new name }.
            var newName = obj is object[] args && args.Length > 1 ? args[1] as string : obj as string;
            if(!string.IsNullOrWhiteSpace(newName)) {
                _messageHub.Publish(new RenameTag(this, newName));
                InvokePropertyChanged(nameof(Name));
            }
        }
        public override string ToString() => Name;

        public int CompareTo(object obj) {
            // Null sorts before every tag.
            if (obj == null) return 1;
            TagViewModel tagViewModel = obj as TagViewModel;
            if (tagViewModel != null)
                return Tag.Name.CompareTo(tagViewModel.Name);
            else
                throw new ArgumentException("Object is not a TagViewModel", nameof(obj));
        }

        public override bool Equals(object obj) {
            return Equals(obj as TagViewModel);
        }

        public bool Equals(TagViewModel other) {
            return other != null &&
                   Guid == other.Guid;
        }

        public override int GetHashCode() {
            // The constant part never changes, so the hash depends only on Guid, matching Equals.
            return unchecked(-453486991 * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Guid);
        }

        public static bool operator ==(TagViewModel left, TagViewModel right) {
            // Two nulls are equal and one null is not, otherwise Equals(TagViewModel) decides.
            return EqualityComparer<TagViewModel>.Default.Equals(left, right);
        }

        public static bool operator !=(TagViewModel left, TagViewModel right) {
            return !(left == right);
        }
    }
}
