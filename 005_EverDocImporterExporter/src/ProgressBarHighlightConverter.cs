/*
 * Turns three bound values (a brush, a width and a height) into a DrawingBrush in which a copy of
 * that brush slides across the element in a loop, giving a moving highlight on a progress bar.
 * Missing, mistyped or non-positive input yields null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EverDocImporterExporter
{
	public class ProgressBarHighlightConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var doubleType = typeof(double);
			if (values == null || values.Length != 3
				|| values[0] == null || values[1] == null || values[2] == null
				|| !typeof(Brush).IsAssignableFrom(values[0].GetType())
				|| !doubleType.IsAssignableFrom(values[1].GetType())
				|| !doubleType.IsAssignableFrom(values[2].GetType()))
			{
				return null;
			}

			var background = (Brush)values[0];
			var width = (double)values[1];
			var height = (double)values[2];

			if ((width <= 0) || double.IsInfinity(width) || double.IsNaN(width) || 
				(height <= 0) || double.IsInfinity(height) || double.IsNaN(height))
			{
				return null;
			}

			// The brush spans -width to width, twice the element's width; with absolute units and
			// no stretch, the rectangle drawn from -width to 0 starts just left of the visible
			// area.
			var brush = new DrawingBrush
			            	{
			            		Viewbox = new Rect(-width, 0, width*2, height),
			            		Viewport = new Rect(-width, 0, width*2, height),
			            		ViewboxUnits = BrushMappingMode.Absolute,
			            		ViewportUnits = BrushMappingMode.Absolute,
			            		TileMode = TileMode.None,
			            		Stretch = Stretch.None
			            	};

		    var globalGroup = new DrawingGroup();
			var dc = globalGroup.Open();

			dc.DrawRectangle(background, null, new Rect(-width, 0, width, height));

			// animate around 200px / sec
			var time = TimeSpan.FromSeconds((width * 2) / 200.0);
			var beginTime = TimeSpan.FromSeconds(1);

			var animation = new DoubleAnimationUsingKeyFrames
			                	{
			                		BeginTime = TimeSpan.Zero,
			                		Duration = new Duration(time + beginTime),
			                		RepeatBehavior = RepeatBehavior.Forever
			                	};
			// The single key frame interpolates from the base X value of 0.
			animation.KeyFrames.Add(new LinearDoubleKeyFrame(width * 2, KeyTime.FromTimeSpan(time)));

			var trans = new TranslateTransform();
			trans.BeginAnimation(TranslateTransform.XProperty, animation);
			brush.Transform = trans;

			dc.Close();
			brush.Drawing = globalGroup;
			return brush;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
