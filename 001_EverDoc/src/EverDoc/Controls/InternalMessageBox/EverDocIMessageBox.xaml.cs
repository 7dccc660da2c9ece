/*
 * Shows in-app message boxes as stacked children of one shared panel instead of separate windows.
 * The static Show overloads build a box from text plus an icon or from a caller's control, add it
 * to the panel and reveal the panel, but they do nothing until GetMessageboxPanel has created that
 * panel. SetButtons labels the buttons with localized strings and records the button set. Each
 * click handler first removes the box through CleanUp, then turns the pressed button into a
 * MessageBoxResult for the caller's callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Everdoc.Utils;

namespace Everdoc.Controls.InternalMessageBox
{
    public partial class EverDocIMessageBox : UserControl
    {
        /// <summary>
        /// Shared by every box and created lazily by GetMessageboxPanel; while it is null, all Show
        /// calls and CleanUp do nothing.
        /// </summary>
        private static EverDocMessageBoxPanel _messageBoxPanel;
        /// <summary>
        /// Only the control-based constructor sets this, so text boxes leave the previous control
        /// in place, even after its box has closed.
        /// </summary>
        private static Control _control;
        public static Control Control => _control;
        private MessageBoxButton _buttons;

        /// <summary>
        /// Receives the result after a button press; when null, the box just closes.
        /// </summary>
        private readonly ReadyFunc _readyFunc;

        private EverDocIMessageBox(Control control, MessageBoxButton buttons, ReadyFunc func)
        {
            InitializeComponent();
            _readyFunc = func;
            _control = control;
            // Clears whatever the markup put into the grid so only the caller's control is shown;
            // a null control leaves the grid empty.
            this.ContentGrid.Children.Clear();
            if (control != null)
                this.ContentGrid.Children.Add(control);

            SetButtons(buttons);
        }

        private EverDocIMessageBox(string text, IMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func)
        {
            InitializeComponent();
            _readyFunc = func;
            textBlock1.Text = text;

            string imgName = null;
            // Maps each icon kind to the key of an image resource looked up from this control's
            // resources.
            switch (image)
            {
                case IMessageBoxImage.Warning:
                    imgName = "imageWarning";
                    break;
                case IMessageBoxImage.Error:
                    imgName = "imageError";
                    break;
                case IMessageBoxImage.Question:
                    imgName = "imageQuestion";
                    break;
                case IMessageBoxImage.Info:
                    imgName = "imageInfo";
                    break;
            }

            image1.Source = (ImageSource)FindResource(imgName);
            SetButtons(buttons);
        }

        private EverDocIMessageBox(string text, ImageSource image, MessageBoxButton buttons, ReadyFunc func)
        {
            InitializeComponent();
            _readyFunc = func;
            textBlock1.Text = text;

            // A null image collapses the icon instead of showing an empty frame.
            if (image != null)
                image1.Source = image;
            else
                image1.Visibility = Visibility.Collapsed;
            SetButtons(buttons);
        }

        /// <summary>
        /// Records the button set so the shared click handlers know which result a button stands
        /// for, then sets localized labels. Visibility is changed only for OK and YesNoCancel.
        /// </summary>
        private void SetButtons(MessageBoxButton buttons)
        {
            _buttons = buttons;
            if (buttons == MessageBoxButton.OK)
            {
                button4.Content = AbGui.LanguageStrings.Instance.Ok;
                // A lone OK uses button4 and hides stackPanel1; Hidden, unlike Collapsed, keeps
                // its layout space.
                stackPanel1.Visibility = Visibility.Hidden;
                button4.Visibility = System.Windows.Visibility.Visible;
            }
            else if (buttons == MessageBoxButton.OKCancel)
            {
                button1.Content = AbGui.LanguageStrings.Instance.Ok;
                button2.Content = AbGui.LanguageStrings.Instance.Cancel;
            }
            else if (buttons == MessageBoxButton.YesNo)
            {
                button1.Content = AbGui.LanguageStrings.Instance.Yes;
                button2.Content = AbGui.LanguageStrings.Instance.No;
            }
            else if (buttons == MessageBoxButton.YesNoCancel)
            {
                button1.Content = AbGui.LanguageStrings.Instance.Yes;
                button2.Content = AbGui.LanguageStrings.Instance.No;
                button3.Content = AbGui.LanguageStrings.Instance.Cancel;
                button3.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Button1 is the affirmative button: OK for OK and OKCancel, Yes otherwise. The box is
        /// removed before the callback runs, so a callback that opens a new box finds the panel
        /// already updated.
        /// </summary>
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            CleanUp();
            if (_readyFunc != null)
            {
                if (_buttons == MessageBoxButton.OK || _buttons == MessageBoxButton.OKCancel)
                    _readyFunc(MessageBoxResult.OK);
                else
                    _readyFunc(MessageBoxResult.Yes);
            }
        }

        /// <summary>
        /// Button2 is the negative button: Cancel for OK and OKCancel, No for YesNo and
        /// YesNoCancel.
        /// </summary>
        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            CleanUp();
            if (_readyFunc != null)
            {
                if (_buttons == MessageBoxButton.OK || _buttons == MessageBoxButton.OKCancel)
                    _readyFunc(MessageBoxResult.Cancel);
                else
                    _readyFunc(MessageBoxResult.No);
            }
        }

        /// <summary>
        /// Only shown for YesNoCancel, so it always reports Cancel.
        /// </summary>
        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            CleanUp();
            _readyFunc?.Invoke(MessageBoxResult.Cancel);
        }

        /// <summary>
        /// The panel is hidden once the grid holds one child or none, so it is hidden even while
        /// one child is still in the grid.
        /// </summary>
        private void CleanUp()
        {
            if (_messageBoxPanel != null)
            {
                _messageBoxPanel.Panel.Children.Remove(this);
                if (_messageBoxPanel.Panel.Children.Count <= 1)
                    _messageBoxPanel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Creates the shared panel on the first call and returns the same instance afterwards;
        /// this must run before any Show call has an effect.
        /// </summary>
        public static EverDocMessageBoxPanel GetMessageboxPanel()
        {
            return _messageBoxPanel ?? (_messageBoxPanel = new EverDocMessageBoxPanel());
        }

        /// <summary>
        /// Each Show overload stacks a new box above any open ones and returns at once; the result
        /// arrives later through func.
        /// </summary>
        public static void Show(string text, IMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func)
        {
            if (_messageBoxPanel != null)
            {
                var messageBox = new EverDocIMessageBox(text, image, buttons, func);
                _messageBoxPanel.Panel.Children.Add(messageBox);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The caller's control becomes the box content and is also exposed through the static
        /// Control property.
        /// </summary>
        public static void Show(Control control, MessageBoxButton buttons, ReadyFunc func)
        {
            if (_messageBoxPanel != null)
            {
                var messageBox = new EverDocIMessageBox(control, buttons, func);
                _messageBoxPanel.Panel.Children.Add(messageBox);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        public static void Show(string text, ImageSource image, MessageBoxButton buttons, ReadyFunc func)
        {
            if (_messageBoxPanel != null)
            {
                var messageBox = new EverDocIMessageBox(text, image, buttons, func);
                _messageBoxPanel.Panel.Children.Add(messageBox);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows a simple information with one button, text is to be used without a ressource string!!
        /// </summary>
        /// <param name="text"></param>
        public static void Show(string text)
        {
            // Uses the info icon and a single OK with no callback, so closing the box reports
            // nothing.
            if (_messageBoxPanel != null)
            {
                var messageBox = new EverDocIMessageBox(text, IMessageBoxImage.Info, MessageBoxButton.OK, null);
                _messageBoxPanel.Panel.Children.Add(messageBox);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }
    }
}
