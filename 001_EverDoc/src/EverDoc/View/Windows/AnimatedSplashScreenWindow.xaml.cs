/*
 * Shows progress text in a splash window and ends that window's dispatcher once loading finishes.
 * AddMessage sends the text through the window's dispatcher, so other threads can call it.
 */
using System;
using System.Windows;

namespace EverDoc.View.Windows
{
    /// <summary>
    /// Interaction logic for AnimatedSplashScreenWindow.xaml
    /// </summary>
    public partial class AnimatedSplashScreenWindow : ISplashScreen
    {
        public AnimatedSplashScreenWindow()
        {
            InitializeComponent();
        }

        public void AddMessage(string message)
        {
            Dispatcher.Invoke(new Action(
                delegate
                    {
                        UpdateMessageTextBox.Text = message;
                    }));
        }

        public void LoadComplete()
        {
            Dispatcher.InvokeShutdown();
        }
    }
}
