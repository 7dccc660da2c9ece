using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AbDefault;
using EverDoc.Helpers;

namespace EverDoc.View.Controls.InternalMessageBox {
    /// <summary>
    /// The messsage box class to use in EverDoc
    /// Use the Show methods to get a new instance of this message box
    /// </summary>
    public partial class EverDocIMessageBox {
        private readonly ReadyFunc _readyFunc;

        /// <summary>
        /// Shared by every box. It stays null until GetMessageboxPanel runs, and until then every
        /// Show call silently does nothing.
        /// </summary>
        private static EverDocMessageBoxPanel _messageBoxPanel;
        /// <summary>
        /// Set only by the control constructor. The text constructors leave it unchanged, so it
        /// keeps the last control shown.
        /// </summary>
        private static Control _control;
        /// <summary>
        /// The click handlers read this to turn a button press into Yes/No or OK/Cancel.
        /// </summary>
        private MessageBoxButton _buttons;

        /// <summary>
        /// Gets the control which is shown, or null
        /// </summary>
        public static Control Control => _control;

        /// <summary>
        /// Creates a new Message Box with the supplied control an buttons
        /// </summary>
        /// <param name="control">The control to show, e.g. a password control</param>
        /// <param name="buttons">The buttons to show (e.g. Yes/No/Cancel)</param>
        /// <param name="func">The function which is executed when ready.</param>
        private EverDocIMessageBox(Control control, MessageBoxButton buttons, ReadyFunc func) {
            InitializeComponent();
            _readyFunc = func;
            _control = control;
            // Removes the grid's XAML content so that only the supplied control appears. A null
            // control leaves the grid empty.
            ContentGrid.Children.Clear();
            if (control != null) {
                ContentGrid.Children.Add(control);
            }
            SetButtons(buttons);
        }

        private EverDocIMessageBox(string text, IMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func) {
            InitializeComponent();
            _readyFunc = func;
            textBlock1.Text = text;
            string imageName = null;
            switch (image) {
                case IMessageBoxImage.Warning:
                    imageName = "imageWarning";
                    break;
                case IMessageBoxImage.Error:
                    imageName = "imageError";
                    break;
                case IMessageBoxImage.Question:
                    imageName = "imageQuestion";
                    break;
                case IMessageBoxImage.Info:
                    imageName = "imageInfo";
                    break;
            }
            // Each key must exist in this control's resources, or FindResource throws.
            image1.Source = (ImageSource)FindResource(imageName);
            SetButtons(buttons);
        }

        private EverDocIMessageBox(string text, ImageSource image, MessageBoxButton buttons, ReadyFunc func) {
            InitializeComponent();
            _readyFunc = func;
            textBlock1.Text = text;
            if (image != null) {
                image1.Source = image;
            }
            else {
                // Hidden rather than Collapsed, so the layout keeps the image's space.
                image1.Visibility = Visibility.Hidden;
            }
            SetButtons(buttons);
        }

        private void SetButtons(MessageBoxButton buttons) {
            _buttons = buttons;
            // For OK, the button pair is collapsed and only button4 shows. button3 is made visible
            // only for YesNoCancel.
            if (buttons == MessageBoxButton.OK) {
                button4.Content = AbstractApplication.Language.GetTranslation("AbGui.Ok");
                stackPanel1.Visibility = Visibility.Collapsed;
                button4.Visibility = Visibility.Visible;
            }
            else if (buttons == MessageBoxButton.OKCancel) {
                button1.Content = AbstractApplication.Language.GetTranslation("AbGui.Ok");
                button2.Content = AbstractApplication.Language.GetTranslation("AbGui.Cancel");
            }
            else if (buttons == MessageBoxButton.YesNo) {
                button1.Content = AbstractApplication.Language.GetTranslation("AbGui.Yes");
                button2.Content = AbstractApplication.Language.GetTranslation("AbGui.No");
            }
            else if (buttons == MessageBoxButton.YesNoCancel) {
                button1.Content = AbstractApplication.Language.GetTranslation("AbGui.Yes");
                button2.Content = AbstractApplication.Language.GetTranslation("AbGui.No");
                button3.Content = AbstractApplication.Language.GetTranslation("AbGui.Cancel");
                button3.Visibility = Visibility.Visible;
            }
        }

        private void Button1_Click(object sender, RoutedEventArgs e) {
            // The box leaves the panel before the callback runs. The callback may be null, as in
            // Show(string).
            CleanUp();
            if (_readyFunc != null) {
                // button1 is the affirmative button: Yes in the Yes/No layouts, OK otherwise.
                if (_buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel) {
                    _readyFunc.Invoke(MessageBoxResult.Yes);
                }
                else {
                    _readyFunc.Invoke(MessageBoxResult.OK);
                }
            }
        }

        private void Button2_Click(object sender, RoutedEventArgs e) {
            CleanUp();
            if (_readyFunc != null) {
                // button2 means No in the Yes/No layouts and Cancel for OKCancel.
                if (_buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel) {
                    _readyFunc.Invoke(MessageBoxResult.No);
                }
                else {
                    _readyFunc.Invoke(MessageBoxResult.Cancel);
                }
            }
        }

        private void Button3_Click(object sender, RoutedEventArgs e) {
            CleanUp();
            // button3 appears only for YesNoCancel, so it always means Cancel.
            _readyFunc?.Invoke(MessageBoxResult.Cancel);
        }

        private void CleanUp() {

            if (_messageBoxPanel != null) {
                _messageBoxPanel.Panel.Children.Remove(this);
                // With two boxes stacked, closing one leaves two children, so the panel stays
                // visible.
                if (_messageBoxPanel.Panel.Children.Count <= 1) { // Remember that the background color rect counts towards
                    _messageBoxPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets the control which can show message boxes
        /// </summary>
        /// <returns></returns>
        public static EverDocMessageBoxPanel GetMessageboxPanel() {
            // Created once on first call and then reused. It must be created before any Show call,
            // or nothing is shown.
            return _messageBoxPanel ?? (_messageBoxPanel = new EverDocMessageBoxPanel());
        }

        /// <summary>
        /// Shows a message
        /// </summary>
        /// <param name="text">The text you want to show</param>
        /// <param name="image">The image type</param>
        /// <param name="buttons">The buttons</param>
        /// <param name="func">The function to call, when ready</param>
        public static void Show(string text, IMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func) {
            // Without a panel the text is not logged or shown, and the callback is never called.
            if (_messageBoxPanel != null) {
                AbstractApplication.Log?.Info($"Showing message box: [{image}] \"{text}\"");
                EverDocIMessageBox box = new EverDocIMessageBox(text, image, buttons, func);
                _messageBoxPanel.Panel.Children.Add(box);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        public static void Show(Control control, MessageBoxButton buttons, ReadyFunc func) {
            if (_messageBoxPanel != null) {
                // control must not be null here, because its type is read for the log.
                AbstractApplication.Log?.Info($"Showing message box control {control.GetType()}");
                EverDocIMessageBox box = new EverDocIMessageBox(control, buttons, func);
                _messageBoxPanel.Panel.Children.Add(box);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows a message
        /// </summary>
        /// <param name="text">The text you want to show</param>
        /// <param name="image">An image to show</param>
        /// <param name="buttons">The buttons</param>
        /// <param name="func">The function to call, when ready</param>
        public static void Show(string text, ImageSource image, MessageBoxButton buttons, ReadyFunc func) {
            if (_messageBoxPanel != null) {
                AbstractApplication.Log?.Info($"Showing message box: \"{text}\"");
                EverDocIMessageBox box = new EverDocIMessageBox(text, image, buttons, func);
                _messageBoxPanel.Panel.Children.Add(box);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows a message with default Ok button and info image
        /// </summary>
        /// <param name="text">The text to show</param>
        public static void Show(string text) {
            if (_messageBoxPanel != null) {
                AbstractApplication.Log?.Info($"Showing message box: \"{text}\"");
                // With no callback, closing this box reports no result.
                EverDocIMessageBox box = new EverDocIMessageBox(text, IMessageBoxImage.Info, MessageBoxButton.OK,
                    null);
                _messageBoxPanel.Panel.Children.Add(box);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }
    }
}
