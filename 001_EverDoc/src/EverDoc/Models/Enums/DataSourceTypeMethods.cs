/*
 * Maps a data source type to its icon file name and loads that file as a BitmapImage from
 * Images/Icons/datasources under the application's base directory.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Everdoc.Models.Enums {
	public static class DataSourceTypeMethods {
		public static BitmapImage GetImage(this DataSourceType type) {
			String image;
			// Ordner and any value without its own case both use folder.png.
			switch(type) {
				case DataSourceType.Dropbox:
					image = "dropbox.png";
					break;
				case DataSourceType.Ordner:
					image = "folder.png";
					break;
				case DataSourceType.GoogleDrive:
					image = "googledrive.png";
					break;
                case DataSourceType.Skydrive:
                     image = "skydrive.png";
                     break;
				 case DataSourceType.EverdocLibrary:
					image = "everdoc.png";
					break;
                default:
					image = "folder.png";
					break;
			}
			// The path is built from the program's folder, whatever the working directory.
			return new BitmapImage(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "Icons", "datasources") + "//" + image));
		}
	}
}
