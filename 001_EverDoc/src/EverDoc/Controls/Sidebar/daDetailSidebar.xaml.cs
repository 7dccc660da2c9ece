/*
 * Runs the detail sidebar's input handling. It suggests tags not yet on the current document,
 * ranked by StringHelper.CalculateDistance against the typed text, and adds a keyword on Enter. It
 * also swaps the name label for an edit box to rename the document's underlying object. Each
 * handler reads the DetailViewModel from DataContext when it runs, so the data context must be set
 * before the sidebar is used.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Everdoc.Controls.AbControls;
using Everdoc.Utils;
using Everdoc.Utils.Converters;
using Everdoc.ViewModels;
using Keyboard = System.Windows.Input.Keyboard;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace Everdoc.Controls.Sidebar {
	/// <summary>
	/// Interaktionslogik für daDetailSidebar.xaml
	/// </summary>
	public partial class daDetailSidebar : UserControl {
		public daDetailSidebar() {
			InitializeComponent();
			// Drops every suggestion whose TagName equals the name of a tag already on the
			// document, skipping null tags; only suggestions with zero matches are kept.
			AutoCompleteTextBox.Filter = list => {
				DetailViewModel ctx = (DetailViewModel)DataContext;
				return list.Where(x => ctx.DocumentItem.Tags.Count(y => y != null && ((AbTagControl)x).TagName == y.Name) == 0).ToList();
			};
			// The box's text is read on every call, so the ranking follows whatever has been typed
			// so far.
			AutoCompleteTextBox.OrderFunction = element => {
				string typedText = AutoCompleteTextBox.Text;
				return StringHelper.CalculateDistance(((AbTagControl)element).TagName, typedText);
			};

			// Marking the event handled keeps any context menu from opening over the details area.
			ScrollViewerDetails.ContextMenuOpening += (sender, args) => {
				args.Handled = true;
			};
		}

		private void AutoCompleteTextBox_OnKeyDown(object sender, KeyEventArgs e) {
			// The typed text is passed on as is, and nothing happens when no view model is set.
			if(e.Key == Key.Enter || e.Key == Key.Return) {
				DetailViewModel ctx = (DetailViewModel)DataContext;
				if(ctx != null) {
					ctx.AddKeyword(AutoCompleteTextBox.Text);
				}
			}
		}

		/// <summary>
		/// Enters edit mode; Hidden rather than Collapsed keeps the label's space in the layout.
		/// </summary>
		private void ButtonBase_OnClick(object sender, RoutedEventArgs e) {
			TextBoxName.Visibility = Visibility.Visible;
			TextBlockName.Visibility = Visibility.Hidden;
			TextBoxName.Focus();
			TextBoxName.SelectAll();
		}

		private void TextBoxName_OnKeyDown(object sender, KeyEventArgs e) {
			DetailViewModel ctx = (DetailViewModel)DataContext;

			switch(e.Key) {
				case Key.Return:
					// Rename's result decides the outcome: on success the label shows the object's
					// Name as read back after renaming; on failure the box stays open with its
					// text selected for another try.
					if(ctx.DocumentItem.UnderlyingObject.Rename(((TextBox)sender).Text)) {
						TextBoxName.Visibility = Visibility.Hidden;
						TextBlockName.Text = ctx.DocumentItem.UnderlyingObject.Name;
						TextBlockName.Visibility = Visibility.Visible;
						TextBlockName.Focus();
					} else {
						TextBoxName.Focus();
						TextBoxName.SelectAll();
					}
					break;
				// Escape discards the edit by showing the object's current name again; the typed
				// text stays in the hidden box.
				case Key.Escape:
					TextBoxName.Visibility = Visibility.Hidden;
					TextBlockName.Text = ctx.DocumentItem.UnderlyingObject.Name;
					TextBlockName.Visibility = Visibility.Visible;
					TextBlockName.Focus();
					break;
			}
		}

		/// <summary>
		/// Leaves edit mode like Escape but does not refresh the label's text.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e) {
			TextBoxName.Visibility = Visibility.Hidden;
			TextBlockName.Visibility = Visibility.Visible;
			TextBlockName.Focus();
		}
	}
}
