/*
 * Sets up the main window on the shared GlobalFormSwitcher. Each sidebar control is registered
 * with the sidebar switcher and each content control with the content switcher. It then shows the
 * main content and main sidebar with the MainViewModel instance.
 */
using System.Windows.Controls;
using Everdoc.Controls.Content;
using Everdoc.Controls.Sidebar;
using Everdoc.ViewModels;

namespace Everdoc.Controls {
	/// <summary>
	/// Interaktionslogik für daMainWindow.xaml
	/// </summary>
	public partial class daMainWindow : UserControl {
		public daMainWindow() {
			InitializeComponent();
			AbGui.GlobalFormSwitcher.Instance.Register<daDetailSidebar>(SidebarFormSwitcher);
			AbGui.GlobalFormSwitcher.Instance.Register<daMainSidebar>(SidebarFormSwitcher);
			AbGui.GlobalFormSwitcher.Instance.Register<daSettingsSidebar>(SidebarFormSwitcher);
			AbGui.GlobalFormSwitcher.Instance.Register<daMainContent>(ContentFormSwitcher);
			AbGui.GlobalFormSwitcher.Instance.Register<daDetailContent>(ContentFormSwitcher);
			AbGui.GlobalFormSwitcher.Instance.Register<daSettingsGeneralContent>(ContentFormSwitcher);
			AbGui.GlobalFormSwitcher.Instance.Register<daSettingsDataSourcesContent>(ContentFormSwitcher);
			AbGui.GlobalFormSwitcher.Instance.Register<daSettingsKeywordContent>(ContentFormSwitcher);
			AbGui.GlobalFormSwitcher.Instance.Register<daSettingsStaticDataSourcesContent>(ContentFormSwitcher);
			// Both SwitchTo calls come after every Register call, so the main views are already
			// registered when shown.
			AbGui.GlobalFormSwitcher.Instance.SwitchTo<daMainContent>(MainViewModel.Instance);
			AbGui.GlobalFormSwitcher.Instance.SwitchTo<daMainSidebar>(MainViewModel.Instance);
		}
    }
}
