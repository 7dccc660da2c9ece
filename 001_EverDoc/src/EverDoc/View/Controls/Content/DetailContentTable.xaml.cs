using System.Windows;
using System.Windows.Controls;
using EverDoc.Helpers;

namespace EverDoc.View.Controls.Content;

public partial class DetailContentTable
{
	public DetailContentTable()
	{
		// Culture is bound before InitializeComponent, as in the other detail views.
		LanguageHelper.BindToCurrentCultureInfo(this);
		InitializeComponent();
	}
}
