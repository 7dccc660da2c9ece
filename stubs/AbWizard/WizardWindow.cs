// Stand-in for AbWizard.WizardWindow of the maker's AbWizard library: shows the configured screens in
// order under the header image. Previous goes back; Next goes on and, on the last screen, finishes
// (closes the window); Abort closes the window at once.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AbWizard
{
    public class WizardWindow : Window
    {
        private readonly WizardConfiguration _configuration;
        private readonly ContentControl _screenHost = new ContentControl { Margin = new Thickness(12) };
        private readonly Button _buttonPrevious;
        private readonly Button _buttonNext;
        private int _index = -1;

        public WizardWindow(WizardConfiguration configuration)
        {
            _configuration = configuration;
            Icon = configuration.Icon;
            Width = 660;
            Height = 520;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            _buttonPrevious = CreateButton(configuration.CaptionButtonPrevious);
            _buttonPrevious.Click += (sender, e) => ShowScreen(_index - 1);
            _buttonNext = CreateButton(configuration.CaptionButtonNext);
            _buttonNext.Click += (sender, e) => Next();
            var buttonAbort = CreateButton(configuration.CaptionButtonAbort);
            buttonAbort.Click += (sender, e) => Close();

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(6) };
            buttons.Children.Add(_buttonPrevious);
            buttons.Children.Add(_buttonNext);
            buttons.Children.Add(buttonAbort);

            var layout = new DockPanel();
            if (configuration.HeaderImage != null)
            {
                var header = new Image { Source = configuration.HeaderImage, Stretch = Stretch.Uniform };
                DockPanel.SetDock(header, Dock.Top);
                layout.Children.Add(header);
            }
            DockPanel.SetDock(buttons, Dock.Bottom);
            layout.Children.Add(buttons);
            layout.Children.Add(_screenHost);
            Content = layout;

            ShowScreen(0);
        }

        private static Button CreateButton(string caption)
        {
            return new Button { Content = caption, MinWidth = 90, Margin = new Thickness(6), Padding = new Thickness(8, 2, 8, 2) };
        }

        private void Next()
        {
            if (_index + 1 < _configuration.Screens.Count)
            {
                ShowScreen(_index + 1);
                return;
            }
            if (_index >= 0)
            {
                _configuration.Screens[_index].LeaveScreen();
            }
            Close();
        }

        private void ShowScreen(int index)
        {
            if (index < 0 || index >= _configuration.Screens.Count)
            {
                return;
            }
            if (_index >= 0)
            {
                _configuration.Screens[_index].LeaveScreen();
            }
            _index = index;

            var screen = _configuration.Screens[index];
            screen.ButtonNext = _buttonNext;
            screen.ButtonPrevious = _buttonPrevious;
            _buttonPrevious.IsEnabled = index > 0;
            _buttonNext.Content = index == _configuration.Screens.Count - 1 ? _configuration.CaptionButtonFinish : _configuration.CaptionButtonNext;
            _screenHost.Content = screen;
            screen.ShowScreen();
        }
    }
}
