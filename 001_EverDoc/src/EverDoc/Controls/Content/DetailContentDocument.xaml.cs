/*
 * Backs a document detail view: it clears its auto-complete box after each selection, shows or
 * collapses an explanation popup on mouse events, and asks the shared view model to dispose its
 * document viewer once the control unloads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Everdoc.Utils;
using Everdoc.ViewModels;

namespace Everdoc.Controls.Content
{
    /// <summary>
    /// Interaction logic for DetailContentDocument.xaml
    /// </summary>
    public partial class DetailContentDocument
    {
        public DetailContentDocument()
        {
            LanguageHelper.BindToCurrentCultureInfo(this);
            InitializeComponent();

            // DataContext must still be an EverDocBaseViewModel when the control unloads, because
            // the cast is direct and not an as-cast.
            Unloaded += (a, b) => ((EverDocBaseViewModel)DataContext).DetailContentDocumentViewModel.DisposeViewer();
        }

        private void AutoCompleteTextBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AutoCompleteTextBox.Text = "";
            AutoCompleteTextBox.SelectedIndex = -1;
        }

        private void Explanation_OnMouseEnter(object sender, MouseEventArgs e)
        {
            ExplanationPopup.Visibility = Visibility.Visible;
        }

        private void Explanation_OnMouseLeave(object sender, MouseEventArgs e)
        {
            ExplanationPopup.Visibility = Visibility.Collapsed;
        }
    }
}
