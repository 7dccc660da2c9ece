/*
 * Wizard screen that shows a picture of the data sources, picking the German or English image from
 * the application's language setting each time the screen is displayed.
 */
using AbCloud;
using AbDefault;
using AbLanguage;
using AbWizard.Screens;
using EverDocCommons;
using Ookii.Dialogs.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EverDoc.Wizard.Screens
{
    /// <summary>
    /// Interaction logic for DataSources.xaml
    /// </summary>
    public partial class DataSources : UserControl, IScreen
    {
        public DataSources()
        {
            InitializeComponent();
        }

        public Button ButtonNext { get; set; }

        public Button ButtonPrevious { get; set; }

        public void LeaveScreen()
        {
        }

        public void ShowScreen()
        {
            // The language is checked on every ShowScreen call, not once in the constructor, so a
            // language switch shows up the next time the screen appears; only German gets
            // datasources.png, every other language gets datasources_en.png.
            if (AbstractApplication.Language.IsGermanSelected)
                ImgSources.Source = new BitmapImage(new Uri("pack://application:,,,/EverDoc;component/Wizard/datasources.png"));
            else
                ImgSources.Source = new BitmapImage(new Uri("pack://application:,,,/EverDoc;component/Wizard/datasources_en.png"));
        }
    }
}
