/*
 * Handles the main sidebar. It blocks context menus on its scroll areas, drops stray mouse capture
 * after calendar clicks, and applies or clears a title filter from a search box. It also sizes the
 * scroll viewer from the enclosing user control's height. Title filtering goes through the shared
 * EverdocEnvironment instance, whose sources are refreshed after every Enter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Everdoc.Utils.Environment;
using Everdoc.Utils.FilterPipe;
using Everdoc.Utils.FilterPipe.Implementations;
using Everdoc.Controls.Sidebar.Filter;
using Everdoc.Models;

namespace Everdoc.Controls.Sidebar {
	/// <summary>
	/// Interaction logic for daMainSidebar.xaml
	/// </summary>
	public partial class daMainSidebar : UserControl {
		public daMainSidebar() {
			InitializeComponent();
			
			MainScrollViewer.ContextMenuOpening += (sender, args) => {
				args.Handled = true;
			};
			ScrollViewerTags.ContextMenuOpening += (sender, args) => {
				args.Handled = true;
			};
		}
		
		private void Calendar1_OnPreviewMouseUp(object sender, MouseButtonEventArgs e) {
			base.OnPreviewMouseUp(e);

			// Unteres MouseUp abfangen, wird wohl sonst von unten angerufen
			if(Mouse.Captured is CalendarItem) {
				Mouse.Capture(null);
			}
		}

		private void UIElement_OnKeyDown(object sender, KeyEventArgs e) {
			Xceed.Wpf.Toolkit.WatermarkTextBox textBox = (Xceed.Wpf.Toolkit.WatermarkTextBox) sender;
			if(e.Key == Key.Enter) {
				// A non-empty text adds a new title filter; an empty text removes every filter
				// whose exact type is Titlefilter.
				if(!String.IsNullOrEmpty(textBox.Text)) {
					EverdocEnvironment.Instance.AddFilter(new Titlefilter {
						FilterParameters = textBox.Text
					});
				} else {
					// ToArray copies the matches first, so removal does not alter the sequence
					// being enumerated.
					foreach(IFilter<Document> filter in EverdocEnvironment.Instance.AllFilters.Where(x => x.GetType() == typeof(Titlefilter)).ToArray()) {
						EverdocEnvironment.Instance.RemoveFilter(filter);
					}
				}
				EverdocEnvironment.Instance.RefreshSources();
			}
		}
		
		/// <summary>
		/// Setzt die Höhe des ScrollViewers und Calendars
		/// </summary>
		private void MyControl_LayoutUpdated(object sender, EventArgs e) {
			// Walks a fixed chain of parents (Grid, FormSwitcher, Grid, UserControl), so the
			// sidebar must sit in exactly that nesting for the casts to succeed.
			if(Parent != null) {
				Grid grid = (Grid) Parent;
				AbGui.FormSwitcher formSwitcher = (AbGui.FormSwitcher) grid.Parent;
				Grid mainGrid = (Grid) formSwitcher.Parent;
				UserControl main = (UserControl) mainGrid.Parent;
				double height = main.ActualHeight;
				if(!Double.IsNaN(height)) {
					// Example: a 600-pixel host gives a Height of 516 and a MaxHeight of 484;
					// MaxHeight wins over Height in WPF, so the viewer renders at 484.
					MainScrollViewer.MaxHeight = height - 84 - 32;
					MainScrollViewer.Height = height - 84;
					MainScrollViewer.CanContentScroll = true;
				}
			}
		}
	}
}
