using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace EverDoc.Helpers;

/// <summary>
/// Small helpers for the document viewers: GDI+ images to WPF bitmaps and work on the UI thread.
/// </summary>
public static class ViewerHelper
{
    /// <summary>
    /// Converts a rendered page to a frozen WPF bitmap, so any thread may hand it to the view.
    /// </summary>
    public static BitmapSource BitmapToBitmapSource(Image image)
    {
        using (var stream = new MemoryStream())
        {
            image.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            return ImageHelper.FromStream(stream);
        }
    }

    public static void ExecuteOnGuiThread(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            action();
        }
        else
        {
            dispatcher.Invoke(action);
        }
    }
}
