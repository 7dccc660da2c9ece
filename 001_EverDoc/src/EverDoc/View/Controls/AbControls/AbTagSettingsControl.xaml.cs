/*
 * Code-behind for a tag settings panel that lets the user rename a tag inline and change its
 * color, sending both changes to the TagViewModel in DataContext. Renaming uses two view states
 * that ToggleRenameGrid swaps between. The rename button enters that mode, and Enter or Escape
 * leaves it. Two color pickers are kept in step with each other.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ColorPickerExtraLib.Controls;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.View.Controls.AbControls;

/// <summary>
/// Interaction logic for AbTagSettingsControl.xaml
/// </summary>
public partial class AbTagSettingsControl : System.Windows.Controls.UserControl
{
    public AbTagSettingsControl()
    {
        InitializeComponent();
    }
    
    private void RenameButton_OnClick(object sender, RoutedEventArgs e)
    {
        ToggleRenameGrid();
    }

    /// <summary>
    /// Enter commits and Escape cancels, and both leave rename mode; other keys go through to
    /// normal text editing.
    /// </summary>
    private void NameTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            var newName = NameTextBox.Text;
            // The rename command runs only for a non-blank name and receives an object array
            // holding the view model and the new text. A blank entry just leaves rename mode.
            if (NameTextBox.DataContext is TagViewModel viewModel && !string.IsNullOrWhiteSpace(newName))
            {
                viewModel.RenameTagCommand.Execute(new object[] { viewModel, newName });
            }
            
            ToggleRenameGrid();
        }
        else if (e.Key == Key.Escape)
        {
            ToggleRenameGrid();
        }
    }
    
    /// <summary>
    /// The visibility of RenameButtons is the only mode flag. Entering rename mode reloads the box
    /// from the current tag name, so text from a cancelled edit is dropped. DataContext must be a
    /// TagViewModel, or the cast throws.
    /// </summary>
    private void ToggleRenameGrid()
    {
        if (RenameButtons.Visibility != Visibility.Visible)
        {
            NameGrid.Visibility = Visibility.Collapsed;
            ActionsStackPanel.Visibility = Visibility.Collapsed;
            RenameButtons.Visibility = Visibility.Visible;
            NameTextBox.Visibility = Visibility.Visible;
            NameTextBox.Text = ((TagViewModel)this.DataContext).Name;
            NameTextBox.Focus();
        }
        else
        {
            NameGrid.Visibility = Visibility.Visible;
            ActionsStackPanel.Visibility = Visibility.Visible;
            RenameButtons.Visibility = Visibility.Collapsed;
            NameTextBox.Visibility = Visibility.Collapsed;
        }
    }
    
    /// <summary>
    /// Handles changes from either picker. The new color is copied into the other picker and its
    /// string form is passed to ChangeTagColorCommand.
    /// </summary>
    private void ColorPicker_OnColorChanged(object sender, RoutedEventArgs e)
    {
        string color = "";
        if (sender is AdvancedColorPicker advanced)
        {
            color = advanced.SelectedColor.ToString();
            cpStandard.SelectedColor = advanced.SelectedColor;
        }
        else if (sender is StandardColorPicker standard)
        {
            color = standard.SelectedColor.ToString();
            cpAdvanced.SelectedColor = standard.SelectedColor;
        }

        ((TagViewModel)this.DataContext).ChangeTagColorCommand.Execute(color);
    }

    private void CloseColorPickerButton_OnClick(object sender, RoutedEventArgs e)
    {
        colorPickerPopup.IsOpen = false;
    }
}
