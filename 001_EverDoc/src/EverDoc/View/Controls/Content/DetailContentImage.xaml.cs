/*
 * Code-behind for an image detail view: it binds the current culture before building its XAML, and
 * shows an explanation popup only while the pointer is over the explanation element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EverDoc.Helpers;

namespace EverDoc.View.Controls.Content;

public partial class DetailContentImage
{
	public DetailContentImage()
	{
		LanguageHelper.BindToCurrentCultureInfo(this);
		InitializeComponent();
	}

	private void Explanation_OnMouseEnter(object sender, MouseEventArgs e)
	{
		ExplanationPopup.Visibility = Visibility.Visible;
	}
	
	private void Explanation_OnMouseLeave(object sender, MouseEventArgs e)
	{
		// Collapsed rather than Hidden, so the popup also gives up its layout space.
		ExplanationPopup.Visibility = Visibility.Collapsed;
	}
}
