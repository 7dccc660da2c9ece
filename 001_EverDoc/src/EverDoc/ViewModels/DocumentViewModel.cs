/*
 * Wraps one document model for WPF binding. Most properties read straight through to the model,
 * and a few setters write back and raise change notifications. Commands send tag, rename and
 * creation-date edits to the app-level environment, the database and the model. The tag list is a
 * name-sorted subset of the app-wide tag view models, matched by Guid; the constructor builds it
 * once and then keeps it in step with the model's tag collection through a change handler. After a
 * tag change succeeds, the data source whose Guid equals DataSourceId is told its files changed,
 * and the app-wide tag counts are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AbSettings;
using Everdoc.Controls.InternalMessageBox;
using Everdoc.database;
using Everdoc.Models;
using Everdoc.Utils;
using Everdoc.ViewModels.Commands;
using EverDocOfficeEnv.Enums;
using ZetaLongPaths;

namespace Everdoc.ViewModels
{
    public class DocumentViewModel : ViewModelBase
    {
        /// <summary>
        /// The wrapped model that the data properties below read from; the constructor reads its
        /// Tags, so a null document throws there.
        /// </summary>
        public readonly Document Document;

        private bool _isSelected;

        public ICommand AddTagCommand { get; set; }
        public ICommand AddNewTagCommand { get; set; }
        public ICommand RenameDocumentCommand { get; set; }
        public ICommand RemoveTagFromDocumentCommand { get; set; }
        public ICommand UpdateCreationDateCommand { get; set; }

        public ObservableCollection<TagViewModel> TagViewModels { get; set; }

        /// <summary>
        /// Gives the alphabetically first tag name: null with no tags, the only name with one tag,
        /// otherwise the first name after ordering (for tags Beta and Alpha it gives Alpha).
        /// </summary>
        public string TagViewModelForSorting
        {
            get
            {
                if (TagViewModels == null || TagViewModels.Count == 0)
                    return null;

                if (TagViewModels.Count == 1)
                    return TagViewModels[0].Name;

                var tags = new List<TagViewModel>(TagViewModels.OrderBy(x => x.Name));

                return tags[0].Name;

            }
        }
        
        public string Guid
        {
            get { return Document.Guid; }
        }

        public string Name
        {
            get { return Document.Name; }
        }

        public string FullFilePath
        {
            get { return Document.FullFilePath; }
        }

        public string PathInDataSource
        {
            get
            {
                var dataSource = App.EverDocBaseViewModel.DataSourceViewModels.FirstOrDefault(x => x.Guid == DataSourceId);

                if (dataSource != null)
                {
                    //converts C:\Source\path\in\datasource to \path\in\datasource
                    var path = Document.Path.Replace(dataSource.Folder, "");

                    // A document stored directly in the data source folder leaves an empty string
                    // here, which is reported as the root backslash.
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        return path;
                    }

                    return "\\";
                }

                // No loaded data source has this document's DataSourceId, so the path is reported
                // as the root as well.
                return "\\";
            }
        }

        public long Type
        {
            get { return Document.Type; }
        }

        public string TypeString
        {
            // Casts the stored number to DocumentType; a number with no matching enum member comes
            // back as its digits.
            get { return ((DocumentType) Type).ToString(); }
        }

        public DateTime CreatedAt
        {
            get { return Document.CreatedAt; }
        }

        public string ShortFileName
        {
            get { return Document.ShortFileName; }
        }

        public string DataSourceId
        {
            get { return Document.DataSourceID; }
        }

        public int Pages
        {
            get { return Document.Pages; }
        }

        public bool PasswordSecured
        {
            get { return Document.PasswordSecured; }
            set
            {
                Document.PasswordSecured = value;
                InvokePropertyChanged("PasswordSecured");
            }
        }

        public string Password
        {
            get { return Document.Password; }
            set
            {
                Document.Password = value;
                InvokePropertyChanged("Password");
            }
        }

        public bool Rescan
        {
            get { return Document.Rescan; }
            set { Document.Rescan = value; }
        }

        /// <summary>
        /// Selection state lives only in this view model, not in the model.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                InvokePropertyChanged("IsSelected");
            }
        }

        public DocumentViewModel(Document document)
        {
            Document = document;

            InitCommands();

            // Keeps the app-wide tag view models whose tag Guid appears among the document's tags,
            // ordered by name; without the app-level view model the list starts empty.
            if (App.EverDocBaseViewModel != null)
                TagViewModels = new ObservableCollection<TagViewModel>((App.EverDocBaseViewModel.TagViewModels.Where(x => Document.Tags.Any(y => y.Guid == x.Tag.Guid))).OrderBy(x => x.Name));
            else
                TagViewModels = new ObservableCollection<TagViewModel>();

            // The handler reads the TagViewModels property each time, so it updates whichever
            // collection InitTagViewModels last put there.
            Document.Tags.CollectionChanged += (sender, e) =>
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            // BeginInvoke queues the insertion on the UI dispatcher so the bound
                            // collection is changed on the UI thread; the TagViewModels
                            // notification below is raised at once, before the queued work runs.
                            Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                            {
                                foreach (Tag tag in e.NewItems)
                                {
                                    // A tag with no matching app-level view model is not shown.
                                    // The others are inserted at their place by name, so the list
                                    // stays sorted in the instance the views are bound to.
                                    var tagViewModel = App.EverDocBaseViewModel?.TagViewModels.FirstOrDefault(x => x.Tag.Guid == tag.Guid);
                                    if (tagViewModel != null)
                                        TagViewModels.Insert(TagViewModels.TakeWhile(x => string.Compare(x.Name, tagViewModel.Name) <= 0).Count(), tagViewModel);
                                }
                            }));
                        }
                        InvokePropertyChanged("TagViewModels");
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        if (e.OldItems != null)
                        {
                           Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                           {
                               foreach (Tag tag in e.OldItems)
                               {
                                   // A tag with no view model in the list gives null, which Remove
                                   // does not find, so nothing changes.
                                   TagViewModels.Remove(TagViewModels.FirstOrDefault(x => x.Tag.Guid == tag.Guid));
                               }
                           }));
                        }
                        InvokePropertyChanged("TagViewModels");
                        break;
                    // Move and Replace only raise the notification; the list itself is left as it
                    // is.
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        InvokePropertyChanged("TagViewModels");
                        break;
                    // Reset empties the list directly, not through the dispatcher.
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        TagViewModels.Clear();
                        InvokePropertyChanged("TagViewModels");
                        break;

                    // Only an action value outside the five handled above reaches this.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            };
        }

        private void InitCommands()
        {
            AddTagCommand = new RelayCommand(AddTag);
            AddNewTagCommand = new RelayCommand(AddNewTag);
            RemoveTagFromDocumentCommand = new RelayCommand(RemoveTagFromDocument);
            RenameDocumentCommand = new RelayCommand(RenameDocument);
            UpdateCreationDateCommand = new RelayCommand(UpdateCreationDate);
        }

        /// <summary>
        /// Filters the given set to tags whose Guid is among the document's tags, orders them by
        /// name and puts a new collection in place of the old one.
        /// </summary>
        public void InitTagViewModels(ObservableCollection<TagViewModel> tagViewModels)
        {
            TagViewModels = new ObservableCollection<TagViewModel>((tagViewModels.Where(x => Document.Tags.Any(y => y.Guid == x.Tag.Guid))).OrderBy(x => x.Name));
        }

        /// <summary>
        /// A non-string or blank argument does nothing. The tag is registered with the environment
        /// and linked in the database before it joins the model's Tags. The constructor's handler
        /// then adds its view model to the list, if the app-level list has one.
        /// </summary>
        private void AddNewTag(object obj)
        {
            var name = obj as string;

            if (!string.IsNullOrWhiteSpace(name))
            {
                var tag = new Tag(name);
                App.EverdocEnvironment.AddTag(tag);

                DbDocumentTagsOperations.Insert(Document, tag);
                Document.Tags.Add(tag);

                var dataSource = App.EverDocBaseViewModel.DataSourceViewModels.FirstOrDefault(x => x.Guid == DataSourceId);
                if (dataSource != null)
                    dataSource.InvokePropertyChanged("Files");

                App.EverDocBaseViewModel.RefreshTagCounts();
            }
        }

        /// <summary>
        /// The environment makes the link; the data source and the tag counts are refreshed only
        /// when it reports success.
        /// </summary>
        private void AddTag(object obj)
        {
            var tagViewModel = obj as TagViewModel;

            if (tagViewModel != null)
            {
                if (App.EverdocEnvironment.AddTagToDocument(Document, tagViewModel.Tag))
                {
                    var dataSource = App.EverDocBaseViewModel.DataSourceViewModels.FirstOrDefault(x => x.Guid == DataSourceId);
                    if (dataSource != null)
                        dataSource.InvokePropertyChanged("Files");

                    App.EverDocBaseViewModel.RefreshTagCounts();
                }
            }
        }

        /// <summary>
        /// Works like AddTag, but a false result from the environment is logged with the tag name
        /// and the file path.
        /// </summary>
        private void RemoveTagFromDocument(object obj)
        {
            var tagViewModel = obj as TagViewModel;

            if (tagViewModel != null)
            {
                if (App.EverdocEnvironment.RemoveTagFromDocument(Document, tagViewModel.Tag))
                {
                    var dataSource = App.EverDocBaseViewModel.DataSourceViewModels.FirstOrDefault(x => x.Guid == DataSourceId);
                    if (dataSource != null)
                        dataSource.InvokePropertyChanged("Files");
                   
                    App.EverDocBaseViewModel.RefreshTagCounts();
                }
                else
                {
                    G.log("Error while removing tag \"" + tagViewModel.Name + "\" from document \"" + Document.FullFilePath + "\"");
                }
            }
        }

        /// <summary>
        /// Any failed check returns without renaming. The checks run in this order: a blank name,
        /// then the same name ignoring case, then an existing file of that name in the document's
        /// folder, then invalid file-name characters. The last two are shown to the user through
        /// the dispatcher.
        /// </summary>
        private void RenameDocument(object obj)
        {
            var newName = obj as string;

            if (string.IsNullOrWhiteSpace(newName))
                return;

            // A name without an extension takes the current one, so renaming report.pdf to summary
            // gives summary.pdf.
            if (string.IsNullOrWhiteSpace(ZlpPathHelper.GetExtension(newName)))
                newName = newName + ZlpPathHelper.GetExtension(Name);

            // Lower-casing both sides makes REPORT.PDF count as the current report.pdf, so a
            // case-only rename is skipped.
            if (newName.ToLower().Equals(Name.ToLower()))
                return;

            if (ZlpIOHelper.FileExists(ZlpPathHelper.Combine(Document.Path, newName)))
            {
                Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                {
                    EverDocIMessageBox.Show(C.L.EverDocDetailContentFileAlreadyExists);
                }));
                return;
            }

            if(newName.ToCharArray().Any(x => Path.GetInvalidFileNameChars().Contains(x)))
            {
                Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                {
                    EverDocIMessageBox.Show(C.L.IllegalCharactersInFileName);
                }));

                return;
            }

            // The embedded-image OCR setting is passed to Rename, and the three name-based
            // properties are re-announced only when Rename reports success.
            if (Document.Rename(newName, App.EverDocBaseViewModel.SettingContentViewModel.OcrEmbeddedImages))
            {
                InvokePropertyChanged("Name");
                InvokePropertyChanged("ShortFileName");
                InvokePropertyChanged("FullFilePath");
            }
        }

        /// <summary>
        /// Expects a boxed DateTime; the cast throws on null or on any other type. An unchanged
        /// date returns at once.
        /// </summary>
        private void UpdateCreationDate(object obj)
        {
            var newCreationTime = (DateTime) obj;

            if (Document.CreatedAt == newCreationTime)
                return;

            // The file time is set on a pool thread; the catch logs any failure, so the
            // continuation runs either way.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    Document.SetCreationTime(newCreationTime);
                }
                catch (Exception e)
                {
                    G.log("Error while setting new creation date");
                    G.log(e);
                }
            }).ContinueWith(a =>
            {
                // The continuation runs on the synchronization context that was current when the
                // command ran, so the notification and the data source's SetFilteredFiles call
                // happen on that thread.
                InvokePropertyChanged("CreatedAt");
                var dataSource = App.EverDocBaseViewModel.DataSourceViewModels.FirstOrDefault(x => x.Guid == DataSourceId);
                if (dataSource != null)
                    dataSource.SetFilteredFiles();

            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// PathInDataSource is computed on each read with no backing field, so this call is how
        /// bindings learn it changed.
        /// </summary>
        public void UpdatePath()
        {
            InvokePropertyChanged("PathInDataSource");
        }

        /// <summary>
        /// The display text is the document name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
