/*
 * Holds the fixed preview size, the "Previews" and "Index" folders under the application's local
 * app data path, and two setting key names.
 */
namespace EverDoc.Model
{
	public static class AppConstants
	{
		public const int PreviewHeight = 720;
		public const int PreviewWidth = 480;

		/// <summary>
		/// Computed once, when the class is first used, from the current application's information.
		/// </summary>
		public static readonly string PreviewSubDirectory = ZetaLongPaths.ZlpPathHelper.Combine(AbCommons.Helper.ApplicationPathHelper.GetApplicationLocalAppDataPath(AbDefault.AbstractApplication.AppInformation), "Previews");
		public static readonly string IndexDirectory = ZetaLongPaths.ZlpPathHelper.Combine(AbCommons.Helper.ApplicationPathHelper.GetApplicationLocalAppDataPath(AbDefault.AbstractApplication.AppInformation), "Index");

		public const string SelectedFileFormat = "SelectedFileFormat";
		public const string SelectedWeekDay = "SelectedWeekDay";
	}
}
