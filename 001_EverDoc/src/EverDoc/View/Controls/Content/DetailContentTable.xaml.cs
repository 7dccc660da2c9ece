using System.Windows;
using System.Windows.Controls;
using EverDoc.Helpers;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.View.Controls.Content;

public partial class DetailContentTable
{
	public DetailContentTable()
	{
		// Culture is bound before InitializeComponent, as in the other detail views.
		LanguageHelper.BindToCurrentCultureInfo(this);
		InitializeComponent();
	}

	/// <summary>
	/// A PasswordBox cannot be bound, so the typed password goes to the document here; the OK
	/// command then reads the workbook with it.
	/// </summary>
	private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
	{
		if (DataContext is DetailContentTableViewModel { DocumentViewModel: { } document })
			document.Password = ((PasswordBox)sender).Password;
	}
}
