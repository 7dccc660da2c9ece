/*
 * Starts the import/export wizard. It copies EverDoc's string setting defaults into the shared
 * settings, reads the roaming folder, library folder and optional language from the command line,
 * and shows one ImportExport screen in a wizard window. Missing or blank folder arguments end the
 * application with exit code 9.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows;
using AbSettings;
using AbSettings.Properties;
using AbSettingsKeeper;
using AbWizard;
using AbWizard.Screens;
using EverDocImporterExporter.ImportExport.Screens;
using Everdoc;
using Settings = Everdoc.Properties.Settings;

namespace EverDocImporterExporter
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App
	{
		private string _everDocRoamingFolder = string.Empty;
		private string _everDocLibraryFolder = string.Empty;
		private string _lang = string.Empty;

		protected override void OnStartup(StartupEventArgs e)
		{
			#region Everdoc settings migration

			try
			{
				// Each string setting's default value goes, via reflection, to the AbSettings
				// property of the same name, or into G.S_OtherSettings when no such property
				// exists; non-string settings are skipped.
				foreach (SettingsProperty prop in Settings.Default.Properties)
				{
					if (prop.PropertyType != typeof(string))
						continue;

					if (typeof(AbSettings.Properties.Settings).GetProperty(prop.Name) != null)
					{
						//Set new property
						typeof(AbSettings.Properties.Settings).GetProperty(prop.Name).SetValue(AbSettings.Properties.Settings.Default, prop.DefaultValue, null);
					}
					else
					{
						//Set new property
						G.S_OtherSettings.Add(prop.Name, prop.DefaultValue as string);
					}
				}
			}
			catch (NullReferenceException exception)
			{
				G.log("Something is WRONG. Do you have the project AbCore.AbSettings referenced in your project?");
				G.log(exception.Message);
				G.log(exception.StackTrace);
			}

			#endregion Everdoc settings migration

			#region determine import/export mode

			// Arguments are the roaming folder, the library folder, then an optional language
			// culture string. With fewer than two, the fields stay empty, so the later check also
			// reaches Shutdown(9).
			if (e.Args.Length > 1)
			{
				_everDocRoamingFolder = e.Args[0];
				_everDocLibraryFolder = e.Args[1];
				_lang = e.Args.Length > 2 ? e.Args[2] : string.Empty;
				// When no language's culture string matches, FirstOrDefault yields the default
				// value.
				G.Language = G.GetLanguages().FirstOrDefault(x => x.LanguageCultureString == _lang); 
			}
			else
			{
				Shutdown(9);
			}

			#endregion determine import/export mode

			if (!string.IsNullOrWhiteSpace(_everDocRoamingFolder) && !string.IsNullOrWhiteSpace(_everDocLibraryFolder))
			{
				var wizardConfiguration = new WizardConfiguration
					{
						HeaderImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Everdoc;component/Wizard/headerimage.png")),
						CaptionButtonAbort = Everdoc.C.L.Abort,
						CaptionButtonFinish = Everdoc.C.L.Close,
						CaptionButtonNext = Everdoc.C.L.Next,
						CaptionButtonPrevious = Everdoc.C.L.Previous,
						Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Everdoc;component/icon.ico"))
					};

				wizardConfiguration.AddScreen(new ImportExport(_everDocRoamingFolder, _everDocLibraryFolder));

				var wizardWindow = new WizardWindow(wizardConfiguration);
				wizardWindow.Show();
			}
			else
			{
				Shutdown(9);
			}
		}
	}
}
