/*
 * Shows the purchase prompt. It fills the yes and no choices with localized text and shows the
 * remaining days only for trial licenses. Choosing yes opens the buy link and closes the window,
 * while choosing no only closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AbSettings;
using AbGui;
using System;
using CommandLink = AbGui.CommandLink;
using Image = System.Windows.Controls.Image;

namespace Everdoc
{
	public partial class BuyFormViewer : ShadowedWindow
	{
		public BuyFormViewer()
		{
			InitializeComponent();
			m_yes.Title = C.L.Buy_YesTitle;
			m_yes.Info =  C.L.Buy_YesText;

			m_no.Title = C.L.Buy_NoTitle;
			m_no.Info = C.L.Buy_NoText;
			m_header.MainWindow = this;

			// A different person image is loaded from the AbGui resources only when the language
			// check reports German.
			if (Everdoc.Language.IsGermanStatic())
			{
				BitmapImage src = new BitmapImage();
				src.BeginInit();
				src.UriSource = new System.Uri(@"pack://application:,,,/AbGui;component/Images/alex_v2.png", UriKind.RelativeOrAbsolute);
				src.EndInit();
				imagePerson.Source = src;
			}
		
			this.m_title.Text = AbSettings.G.S.AppName;
			if (AbSettings.G.LicenseType == AbSettings.LicenseType.trial)
			{
				// A negative day count blanks the text, so -1 shows nothing; otherwise the count
				// is formatted into the placeholders already in the XAML text.
				m_timeleftText.Text = C.DaysToGo.Days < 0 ? "" : string.Format(m_timeleftText.Text, C.DaysToGo.Days);
			}
			else
				m_timeleftText.Visibility = Visibility.Collapsed;
		}

		private void m_yes_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// The German buy link is opened whatever the current language is.
			AbGui.Helper.CreateProcess(AbSettings.G.S.BuyLink_de);
			this.Close();
		}

		private void m_no_MouseUp(object sender, MouseButtonEventArgs e)
		{
			this.Close();
		}
	}
}
