/*
 * Code-behind for a text detail view: whenever its FlowDocumentReader resizes or changes page
 * views, it asks DetailContentTextViewModel to re-evaluate its commands' can-execute state.
 */
using System.Windows.Controls;
using EverDoc.Helpers;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.View.Controls.Content;

public partial class DetailContentText
{
	public DetailContentText()
	{
		LanguageHelper.BindToCurrentCultureInfo(this);
		InitializeComponent();
		
		FlowDocumentReader.SizeChanged += (sender, args) =>
		{
			FlowDocumentReaderOnSizeChanged();
		};
		FlowDocumentReader.PageViewsChanged += (sender, args) =>
		{
			FlowDocumentReaderOnSizeChanged();
		};
	}

	/// <summary>
	/// Static: the refresh goes through the view model type, not through this control's DataContext
	/// instance.
	/// </summary>
	private static void FlowDocumentReaderOnSizeChanged()
	{
		DetailContentTextViewModel.UpdateCanExecuteMethods();
	}
}
