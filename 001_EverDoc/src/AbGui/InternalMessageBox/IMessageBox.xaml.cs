/*
 * Shows message boxes as overlays inside one shared MessageBoxPanel, not as separate windows. A
 * static Show overload builds a box from text plus an image, or from a caller's control. It sets
 * the button captions from LanguageStrings, adds the box to the panel's grid and makes the panel
 * visible. Show does something only after GetMessageboxPanel has created the panel. When a button
 * is clicked, the box removes itself, collapses the panel if the grid is nearly empty, and then
 * passes a MessageBoxResult to the optional callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AbGui.InternalMessageBox
{
    /// <summary>
    /// Interaction logic for InternalMessageBox.xaml
    /// </summary>
    public partial class IMessageBox : UserControl
    {
        /// <summary>
        /// Shared by every box and created by GetMessageboxPanel; while it is null, each Show call
        /// returns without showing anything.
        /// </summary>
        private static MessageBoxPanel _messageBoxPanel;
        /// <summary>
        /// Holds the control passed to the latest control-based constructor; CleanUp leaves it set,
        /// so Control still returns it after that box has closed.
        /// </summary>
        private static Control _control;
        /// <summary>
        /// Recorded by SetButtons so the click handlers can tell whether button1 and button2 mean
        /// Yes/No or OK/Cancel.
        /// </summary>
        private MessageBoxButton _buttons;
        private readonly ReadyFunc _readyFunc;


        public static Control Control
        {
            get
            {
                return _control;
            }
        }


        #region Constructor

        private IMessageBox(Control control, MessageBoxButton buttons, ReadyFunc func)
        {
            InitializeComponent();
            _readyFunc = func;
            _control = control;
            // The grid is emptied first so that only the caller's control, if one is given, fills
            // it; a null control leaves it empty.
            ContentGrid.Children.Clear();
            if (control != null)
                ContentGrid.Children.Add(control);
            SetButtons(buttons);
        }

        private IMessageBox(string text, IMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func)
        {
            InitializeComponent();
            _readyFunc = func;

            textBlock1.Text = text;
            // An image value other than these four leaves image1 with whatever source the XAML
            // gives it.
            if (image == IMessageBoxImage.Question)
            {
                image1.Source = (ImageSource)FindResource("imageQuestion");
            }
            else if (image == IMessageBoxImage.Warning)
            {
                image1.Source = (ImageSource)FindResource("imageWarning");
            }
            else if (image == IMessageBoxImage.Error)
            {
                image1.Source = (ImageSource)FindResource("imageError");
            }
            else if (image == IMessageBoxImage.Info)
            {
                image1.Source = (ImageSource)FindResource("imageInfo");
            }
            SetButtons(buttons);
        }

        private IMessageBox(string text, ImageSource image, MessageBoxButton buttons, ReadyFunc func)
        {
            InitializeComponent();
            _readyFunc = func;

            textBlock1.Text = text;
            if (image != null)
                image1.Source = image;
            else
                image1.Visibility = Visibility.Hidden;
            SetButtons(buttons);
        }

        private void SetButtons(MessageBoxButton buttons)
        {
            _buttons = buttons;

            // button1 takes OK or Yes and button2 Cancel or No; button3 is made visible only for
            // YesNoCancel, and a lone OK uses button4 and collapses stackPanel1 instead.
            if (buttons == MessageBoxButton.OK)
            {
                button4.Content = LanguageStrings.Instance.Ok;
                stackPanel1.Visibility = Visibility.Collapsed;
                button4.Visibility = Visibility.Visible;
            }
            else if (buttons == MessageBoxButton.OKCancel)
            {
                button1.Content = LanguageStrings.Instance.Ok;
                button2.Content = LanguageStrings.Instance.Cancel;
            }
            else if (buttons == MessageBoxButton.YesNo)
            {
                button1.Content = LanguageStrings.Instance.Yes;
                button2.Content = LanguageStrings.Instance.No;
            }
            else if (buttons == MessageBoxButton.YesNoCancel)
            {
                button1.Content = LanguageStrings.Instance.Yes;
                button2.Content = LanguageStrings.Instance.No;
                button3.Content = LanguageStrings.Instance.Cancel;
                button3.Visibility = Visibility.Visible;
            }            
        }
        #endregion

        #region Metoden

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // The box is removed before the callback runs, so a callback that opens another box
            // adds it to a panel this box has already left.
            CleanUp();

            if (_readyFunc != null)
            {
                if (_buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel)
                {
                    _readyFunc(MessageBoxResult.Yes);
                }
                else //OK
                {
                    _readyFunc(MessageBoxResult.OK);
                }
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            CleanUp();

            if (_readyFunc != null)
            {
                if (_buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel)
                {
                    _readyFunc(MessageBoxResult.No);
                }
                else //Cancel
                {
                    _readyFunc(MessageBoxResult.Cancel);
                }
            }
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            CleanUp();

            if (_readyFunc != null)
            {
                // button3 is made visible only for YesNoCancel, so it always reports Cancel.
                _readyFunc(MessageBoxResult.Cancel);
            }
        }

        private void CleanUp()
        {
            if (_messageBoxPanel != null)
            {
                _messageBoxPanel.Panel.Children.Remove(this);
                // The panel is collapsed once its grid holds one child or none after this removal;
                // for example, two children before the click leave one, and the panel is hidden.
                if (_messageBoxPanel.Panel.Children.Count <= 1)
                    _messageBoxPanel.Visibility = Visibility.Collapsed;
            }
        }


        #endregion

        #region Statische Metoden

        /// <summary>
        /// Creates the shared panel on the first call and returns that same instance afterwards;
        /// the Show overloads depend on this having run.
        /// </summary>
        public static MessageBoxPanel GetMessageboxPanel()
        {
            if (_messageBoxPanel == null)
            {
                _messageBoxPanel = new MessageBoxPanel();
            }
            return _messageBoxPanel;
        }

        public static void Show(string text, IMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func)
        {
            if (_messageBoxPanel != null)
            {
                var iMessageBox = new IMessageBox(text, image, buttons, func);
                // Boxes pile up in the grid in call order, and showing one makes the panel visible
                // again even if an earlier close collapsed it.
                _messageBoxPanel.Panel.Children.Add(iMessageBox);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        public static void Show(Control control, MessageBoxButton buttons, ReadyFunc func)
        {
            if (_messageBoxPanel != null)
            {
                var iMessageBox = new IMessageBox(control, buttons, func);
                _messageBoxPanel.Panel.Children.Add(iMessageBox);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        public static void Show(string text, ImageSource image, MessageBoxButton buttons, ReadyFunc func)
        {
            if (_messageBoxPanel != null)
            {
                var iMessageBox = new IMessageBox(text, image, buttons, func);
                _messageBoxPanel.Panel.Children.Add(iMessageBox);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        public static void Show(string text)
        {
            if (_messageBoxPanel != null)
            {
                // The callback is null, so clicking the button only removes the box.
                var iMessageBox = new IMessageBox(text, IMessageBoxImage.Info, MessageBoxButton.OK, null);
                _messageBoxPanel.Panel.Children.Add(iMessageBox);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        } 
        #endregion
    }
}
