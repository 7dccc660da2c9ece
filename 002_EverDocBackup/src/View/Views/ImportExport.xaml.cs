using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AbWizard.Screens;
using Everdoc.C;

namespace EverDocImporterExporter.ImportExport.Screens
{
	/// <summary>
	///     Interaction logic for ImportExport.xaml
	/// </summary>
	public partial class ImportExport : UserControl, IScreen
	{
		private readonly string _everDocRoamingFolder;
		private readonly string _everDocLibraryFolder;

		public ImportExport( string everDocRoamingFolder, string everDocLibraryFolder )
		{
			_everDocRoamingFolder = everDocRoamingFolder;
			_everDocLibraryFolder = everDocLibraryFolder;
			InitializeComponent();
		}

		#region IScreen Members

		public Button ButtonNext { get; set; }

		public Button ButtonPrevious { get; set; }

		public void LeaveScreen()
		{
		}

		public void ShowScreen()
		{
			// Next stays disabled until a backup or restore has been attempted; either button
			// handler re-enables it afterwards, whatever the outcome.
			ButtonNext.IsEnabled = false;
		}

		#endregion

		private void ButtonBackup_Click( object sender, RoutedEventArgs e )
		{
			MakeBackup();
			// Runs even after a cancel or failure, so the user can always move past this step once
			// they have tried.
			ButtonNext.IsEnabled = true;
		}

		public void MakeBackup()
		{
			ResetView();
			// The suggested name is today's date as month, day and two-digit year, e.g. 031524.edb
			// for 15 March 2024.
			var dialog = new System.Windows.Forms.SaveFileDialog
			             {
			             	AddExtension = true,
			             	DefaultExt = "edb",
			             	Filter = "Everdoc Backup|*.edb",
			             	FileName = String.Format( "{0:MMddyy}.edb", DateTime.Today )
			             };

			System.Windows.Forms.DialogResult result = dialog.ShowDialog();
			if ( result == System.Windows.Forms.DialogResult.Cancel )
			{
				return;
			}
			if ( result == System.Windows.Forms.DialogResult.OK )
			{
				ShowProgressView();

				try
				{
					bool success = EverDocBackup.Backup( _everDocRoamingFolder, _everDocLibraryFolder, dialog.FileName, PbActionProgress );
					// The wait cursor set by ShowProgressView must be cleared on every path,
					// including the catch, or it stays stuck over the whole application.
					Mouse.OverrideCursor = null;
					if ( success )
					{
						ShowSuccessView();
					}
					else
					{
						ShowErrorView();
					}
				}
				catch ( Exception e )
				{
					Mouse.OverrideCursor = null;
					(( TextBlock )StackPanelError.Children[ 0 ]).Text = L.EverDoc_BackupWizard_Error;
					AbSettings.G.log( e );
					ShowErrorView();
				}
				return;
			}

			// Reached only when the dialog returns neither OK nor Cancel.
			ShowErrorView();
		}

		private void ButtonRestore_Click( object sender, RoutedEventArgs e )
		{
			RestoreBackup();
			ButtonNext.IsEnabled = true;
		}

		public void RestoreBackup()
		{
			ResetView();

			var dialog = new System.Windows.Forms.OpenFileDialog
			             {
			             	AddExtension = true,
			             	DefaultExt = "edb",
			             	Filter = "Everdoc Backup|*.edb"
			             };

			if ( dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
			{
				ShowProgressView();

				try
				{
					bool success = EverDocBackup.Restore( dialog.FileName, _everDocRoamingFolder, PbActionProgress );
					Mouse.OverrideCursor = null;
					if ( !success )
					{
						(( TextBlock )StackPanelError.Children[ 0 ]).Text = L.EverDoc_BackupWizard_Error;
						ShowErrorView();
						return;
					}
					ShowSuccessView();
					return;
				}
				catch ( Exception exception )
				{
					Mouse.OverrideCursor = null;
					(( TextBlock )StackPanelError.Children[ 0 ]).Text = L.EverDoc_BackupWizard_InvalidFile;
					AbSettings.G.log( exception );
				}
			}

			ShowErrorView();
		}

		/// <summary>
		/// Hides all three panels so nothing from a previous attempt shows while the file dialog is
		/// open.
		/// </summary>
		private void ResetView()
		{
			StackPanelProgress.Visibility = Visibility.Collapsed;
			StackPanelSuccess.Visibility = Visibility.Collapsed;
			StackPanelError.Visibility = Visibility.Collapsed;
		}

		private void ShowErrorView()
		{
			StackPanelSuccess.Visibility = Visibility.Collapsed;
			StackPanelProgress.Visibility = Visibility.Collapsed;
			StackPanelError.Visibility = Visibility.Visible;
		}

		private void ShowSuccessView()
		{
			StackPanelSuccess.Visibility = Visibility.Visible;
			StackPanelError.Visibility = Visibility.Collapsed;
			StackPanelProgress.Visibility = Visibility.Collapsed;
		}

		private void ShowProgressView()
		{
			Mouse.OverrideCursor = Cursors.Wait;
			StackPanelProgress.Visibility = Visibility.Visible;
			StackPanelSuccess.Visibility = Visibility.Collapsed;
			StackPanelError.Visibility = Visibility.Collapsed;
		}
	}
}
