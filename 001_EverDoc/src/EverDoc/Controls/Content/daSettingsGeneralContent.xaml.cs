/*
 * Drives the general settings page: the version line, the interface language list, the update
 * check, launching the language editor and the default printer choice. The constructor fills the
 * language list and then selects the current language, and binds the page to the "static_C"
 * resource. Each selection handler writes the chosen value straight back into the shared settings,
 * so changes apply as soon as they are picked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using AbFlexTrans;
using AbGui;
using AbSettings;
using Everdoc.Utils;
using Everdoc.Utils.Environment;
using Everdoc.ViewModels;
using Everdoc.WPFHelpers;
using Hoot;
using Environment = System.Environment;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace Everdoc.Controls.Content
{
    /// <summary>
    /// Interaction logic for daSettingsGeneralContent.xaml
    /// </summary>
    public partial class daSettingsGeneralContent
    {
        public daSettingsGeneralContent()
        {
            InitializeComponent();
            m_languageList.Items.Clear();
            // Year and version are joined as "Year (AppVersion)".
            m_version.Text = string.Format("{0} ({1})", G.S.Year, G.S.AppVersion);

            foreach (var info in G.GetLanguages())
            {
                m_languageList.Items.Add(info);
            }

            // Runs after the loop so the current language can be matched against items already in
            // the list.
            m_languageList.SelectedItem = G.Language;
            DataContext = FindResource("static_C");
            ScrollViewerGeneral.ContextMenuOpening += (sender, args) => args.Handled = true;
        }

        private void Link_Click(object sender, EventArgs e)
        {
            // The wait cursor covers the update check, and the arrow cursor is restored once the
            // call returns.
            Cursor = Cursors.Wait;
            App.CheckForUpdates(false);
            Cursor = Cursors.Arrow;
        }

        private void Link_Click_Language_Missing(object sender, EventArgs e)
        {
            Cursor = Cursors.Wait;
            try
            {
                string cmdPath = Path.Combine(G.GetAppDirectory(), "AbFlexTransEditor.exe");
                // With no default.lang in the local language folder, the editor starts with the
                // single argument "default"; otherwise it opens that file, e.g. filepath="<lang
                // path>default.lang" appName="<app name>" showinstructions=true.
                if (!File.Exists(G.GetLocalAppDataLangPath() + "default.lang"))
                {
                    Process.Start(cmdPath, "default");
                }
                else
                {
                    Process.Start(cmdPath, "filepath=\"" + G.GetLocalAppDataLangPath() + "default.lang\" appName=\"" + G.S.AppName + "\" showinstructions=true");
                }
            }
            catch (Exception ex)
            {
                // A missing or failing editor is shown and logged rather than ignored.
                G.log(ex);
                MessageBox.Show(ex.Message);
            }
            Cursor = Cursors.Arrow;
        }

        private void m_languageList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Cursor = Cursors.Wait;
            // The language is stored before the environment refresh so the refresh runs with the
            // newly chosen language.
            G.Language = (LanguageInfo)((ListBox) sender).SelectedItem;
            EverdocEnvironment.Instance.RefreshSources();
            Cursor = Cursors.Arrow;
        }

        private void FileComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            // The printer list change is announced on every selection, even when the default
            // printer stays the same.
            SettingsViewModel.Instance.InvokePropertyChanged("PrinterList");
            // The default printer is written only when the selection differs from the stored name,
            // so reselecting the same printer changes nothing.
            if (comboBox != null && comboBox.SelectedItem != null && SettingsViewModel.Instance.DefaultPrinterName != comboBox.SelectedItem.ToString())
            {
                SettingsViewModel.Instance.DefaultPrinterName = comboBox.SelectedItem.ToString();
            }
        }
    }
}
