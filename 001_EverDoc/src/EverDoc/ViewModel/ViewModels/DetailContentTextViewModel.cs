/*
 * Shows a document's extracted text as a FlowDocument holding one paragraph, built synchronously
 * in SetDocument from TextExtractionService. Paging is left to a FlowDocumentPageViewer passed as
 * the command parameter. The commands check its CanGoToNextPage and CanGoToPreviousPage and move
 * one page from its MasterPageNumber.
 */
using AbCommons.Commands;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Model.Enums;
using EverDoc.Services;
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace EverDoc.ViewModel.ViewModels;

public sealed class DetailContentTextViewModel : DetailContentBaseViewModel
{
    private readonly TextExtractionService _textExtractionService;
    private readonly EverDocEnvironmentService _everDocEnvironmentService;
    private FlowDocument _flowDocument;

    protected override DocumentViewerType ViewerType => DocumentViewerType.Text;

    public FlowDocument Document
    {
        get => _flowDocument;
        private set => SetProperty(ref _flowDocument, value);
    }

    public ICommand ShowNextPageCommand { get; }
    public ICommand ShowPreviousPageCommand { get; }

    /// <inheritdoc ctor="" />
    public DetailContentTextViewModel(IAbLog log, IMessageHub messageHub, ILanguage language, EverDocViewModel everDocViewModel, EverDocEnvironmentService everDocEnvironmentService, GridSplitterViewModel gridSplitterViewModel, TextExtractionService textExtractionService)
        : base(log, messageHub, language, everDocViewModel, gridSplitterViewModel)
    {
        _textExtractionService = textExtractionService;
        _everDocEnvironmentService = everDocEnvironmentService;
        ShowNextPageCommand = new RelayCommand(ShowNextPage, CanShowNextPage);
        ShowPreviousPageCommand = new RelayCommand(ShowPreviousPage, CanShowPreviousPage);
    }

    protected override void SetDocument(DocumentViewModel documentViewModel)
    {
        base.SetDocument(documentViewModel);

        if (DocumentViewModel != null)
        {
            string text = null;

            try
            {
                // Only out-of-memory is caught here; any other exception from extraction leaves
                // this method before the document or progress bar is updated.
                text = _textExtractionService.GetTextFromDocument(_everDocEnvironmentService, DocumentViewModel.Document, false);
            }
            catch (OutOfMemoryException e)
            {
                // Out of memory still yields an empty document, because a null text goes into the
                // paragraph as an empty one.
                _log?.Warn($"Out of memory exception while extracting text from document", e);
            }

            var paragraph = new Paragraph();
            paragraph.Inlines.Add(text ?? string.Empty);

            Document = new FlowDocument(paragraph);
        }
        else
        {
            // A null document clears the view.
            Document = null;
        }

        // Reached after both branches, so the progress bar is hidden whether or not text was set.
        ShowProgressBar = false;
    }

    /// <summary>
    /// Static, with no own state: it only makes WPF ask every command's CanExecute again, for
    /// callers that need the page buttons refreshed.
    /// </summary>
    public static void UpdateCanExecuteMethods()
        => CommandManager.InvalidateRequerySuggested();

    /// <summary>
    /// False for anything that is not a FlowDocumentPageViewer, including null.
    /// </summary>
    public static bool CanShowNextPage(object obj)
        => obj is FlowDocumentPageViewer { CanGoToNextPage: true };

    private void ShowNextPage(object obj)
    {
        _log?.Info("<ShowNextPageCommand>");

        if (obj is FlowDocumentPageViewer viewer)
            viewer.GoToPage(viewer.MasterPageNumber + 1);
    }

    private static bool CanShowPreviousPage(object obj)
        => obj is FlowDocumentPageViewer { CanGoToPreviousPage: true };

    private void ShowPreviousPage(object obj)
    {
        _log?.Info("<ShowPreviousPageCommand>");

        if (obj is FlowDocumentPageViewer viewer)
            viewer.GoToPage(viewer.MasterPageNumber - 1);
    }
}
