/*
 * Wraps a Tag model for data binding: name, color, GUID and usage count pass straight through to
 * the model, and the model's change notifications are raised again under the same names. The
 * command properties are looked up on App.EverDocBaseViewModel on each read rather than stored, so
 * bindings get whichever child view model exists at that moment. Text display and sorting both use
 * the tag name.
 */
using System;
using System.Windows.Input;
using Everdoc.Models;
using Everdoc.Utils;

namespace Everdoc.ViewModels
{
    public class TagViewModel : ViewModelBase, IComparable
    {
        /// <summary>
        /// Public and readonly. Every pass-through property reads it on each get.
        /// </summary>
        public readonly Tag Tag;

        public int UsageCount { get { return Tag.UsageCount; } }

        public string Guid { get { return Tag.Guid; } }

        public string Name { get { return Tag.Name; } }

        public string Color { get { return Tag.Color; } }

        public ICommand RemoveTagFilterCommand
        {
            get { return App.EverDocBaseViewModel.MainContentViewModel.RemoveTagFilterCommand; }
        }

        public ICommand RemoveTagFromNewDataSourceCommand
        {
            get { return App.EverDocBaseViewModel.SettingContentViewModel.RemoveTagFromNewDataSourceCommand; }
        }

        public ICommand DeleteTagCommand
        {
            get { return App.EverDocBaseViewModel.SettingContentViewModel.DeleteTagCommand; }
        }

        public ICommand DeleteTagFromDocumentCommand
        {
            get
            {
                // Picks the first detail view model that is not null, in the order image, text,
                // table, and otherwise returns the document view model's command.
                if (App.EverDocBaseViewModel.DetailContentImageViewModel != null)
                {
                    return App.EverDocBaseViewModel.DetailContentImageViewModel.RemoveTagFromDocumentCommand;
                }
                else
                {
                    if (App.EverDocBaseViewModel.DetailContentTextViewModel != null)
                    {
                        return App.EverDocBaseViewModel.DetailContentTextViewModel.RemoveTagFromDocumentCommand;
                    }
                    else
                    {
                        if (App.EverDocBaseViewModel.DetailContentTableViewModel != null)
                        {
                            return App.EverDocBaseViewModel.DetailContentTableViewModel.RemoveTagFromDocumentCommand;
                        }
                        else
                        {
                            return App.EverDocBaseViewModel.DetailContentDocumentViewModel.RemoveTagFromDocumentCommand;
                        }
                    }
                }
            }
        }

        public ICommand RenameTagCommand
        {
            get { return App.EverDocBaseViewModel.SettingContentViewModel.RenameTagCommand; }
        }

        public TagViewModel(Tag tag)
        {
            Tag = tag;
            // Raised again under the model's property name, so a binding to the property here with
            // the same name refreshes.
            Tag.PropertyChanged += (sender, args) =>
            {
                //refresh the binding manually
                InvokePropertyChanged(args.PropertyName);
            };
        }

        public override string ToString()
        {
            return Name;
        }

        public int CompareTo(object obj)
        {
            // A null argument sorts before this tag.
            if (obj == null) { return 1; }

            var otherTagViewModel = obj as TagViewModel;
            if (otherTagViewModel != null)
            {
                // Uses string.CompareTo, which is culture-sensitive; for example, comparing
                // "Apple" with "Bank" gives a negative value. Any argument that is not a
                // TagViewModel throws.
                return Tag.Name.CompareTo(otherTagViewModel.Name);
            }
            throw new ArgumentException("Object is not a TagViewModel");
        }
    }
}
