/*
 * Lets a wizard step save or restore an .edb backup, with the file chosen through a Windows Forms
 * save or open dialog. Each operation first collapses all three result panels. It then shows the
 * progress panel with a wait cursor and calls the backup service, passing the progress bar.
 * Afterwards it clears the cursor and shows either the success or the error panel. The Next button
 * is disabled whenever the screen is shown and is enabled once either button's operation returns.
 * ButtonNext must be assigned before ShowScreen or the click handlers run, since both dereference
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AbDefault;
using AbLog.Commons.Interfaces;
using AbWizard.Screens;
using EverDocBackup.Model;

namespace EverDocBackup.View.Views
{
	/// <summary>
	///     Interaction logic for ImportExport.xaml
	/// </summary>
	public partial class ImportExport : UserControl, IScreen
	{
		private readonly IAbLog _log;
		private readonly string _everDocLocalAppDataFolder;
		private readonly string _everDocLibraryFolder;

		public ImportExport( IAbLog log, string everDocLocalAppDataFolder, string everDocLibraryFolder )
		{
			_log = log;
			_everDocLocalAppDataFolder = everDocLocalAppDataFolder;
			_everDocLibraryFolder = everDocLibraryFolder;
			// InitializeComponent must run before the next statement, which reads
			// StackPanelError's first child and would throw if that child is not a TextBlock.
			InitializeComponent();
			(( TextBlock )StackPanelError.Children[ 0 ]).Text = AbstractApplication.Language.GetTranslation( "EverDoc.BackupWizard.Error" );
		}

		#region IScreen Members

		public Button ButtonNext { get; set; }

		public Button ButtonPrevious { get; set; }

		public void LeaveScreen()
		{
		}

		public void ShowScreen()
		{
			ButtonNext.IsEnabled = false;
		}

		#endregion

		private void ButtonBackup_Click( object sender, RoutedEventArgs e )
		{
			MakeBackup();
			ButtonNext.IsEnabled = true;
		}

		public void MakeBackup()
		{
			ResetView();
			// The suggested name is today's month, day and two-digit year as six digits, followed
			// by .edb.
			var dialog = new System.Windows.Forms.SaveFileDialog
			             {
			             	AddExtension = true,
			             	DefaultExt = "edb",
			             	Filter = "Everdoc Backup|*.edb",
			             	FileName = String.Format( "{0:MMddyy}.edb", DateTime.Today )
			             };

			System.Windows.Forms.DialogResult result = dialog.ShowDialog();
			// Cancel returns with every panel collapsed by ResetView, so nothing is shown.
			if ( result == System.Windows.Forms.DialogResult.Cancel )
			{
				return;
			}
			if ( result == System.Windows.Forms.DialogResult.OK )
			{
				ShowProgressView();

				try
				{
					bool success = EverDocBackupService.Backup( _log, _everDocLocalAppDataFolder, _everDocLibraryFolder, dialog.FileName, PbActionProgress );
					// The cursor is cleared by hand on each path because ShowProgressView set the
					// wait cursor and there is no finally block.
					Mouse.OverrideCursor = null;
					if ( success )
					{
						ShowSuccessView();
					}
					else
					{
						(( TextBlock )StackPanelError.Children[ 0 ]).Text = AbstractApplication.Language.GetTranslation( "EverDoc.BackupWizard.Error" );
						ShowErrorView();
					}
				}
				catch ( Exception e )
				{
					Mouse.OverrideCursor = null;
					(( TextBlock )StackPanelError.Children[ 0 ]).Text = AbstractApplication.Language.GetTranslation( "EverDoc.BackupWizard.Error" );
					_log?.Error( "Exception while creating backup.", e );
					ShowErrorView();
				}
				return;
			}

			// Reached only for a dialog result other than OK or Cancel.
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

			// Any result other than OK, including Cancel, falls through to the error panel, unlike
			// MakeBackup.
			if ( dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
			{
				ShowProgressView();

				try
				{
					// Only the local app data folder is passed as the target; the library folder
					// is not used for restoring.
					bool success = EverDocBackupService.Restore( _log, dialog.FileName, _everDocLocalAppDataFolder, PbActionProgress );
					Mouse.OverrideCursor = null;
					if ( !success )
					{
						(( TextBlock )StackPanelError.Children[ 0 ]).Text = AbstractApplication.Language.GetTranslation( "EverDoc.BackupWizard.Error" );
						ShowErrorView();
						return;
					}
					ShowSuccessView();
					return;
				}
				catch ( Exception exception )
				{
					Mouse.OverrideCursor = null;
					(( TextBlock )StackPanelError.Children[ 0 ]).Text = AbstractApplication.Language.GetTranslation( "EverDoc.BackupWizard.InvalidFile" );
					_log?.Error( "Exception while restoring backup.", exception );
				}
			}

			// Reached after a non-OK dialog and after a caught exception; the success and failure
			// paths return earlier.
			ShowErrorView();
		}

		/// <summary>
		/// Unlike ShowProgressView, this leaves the mouse cursor unchanged.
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
