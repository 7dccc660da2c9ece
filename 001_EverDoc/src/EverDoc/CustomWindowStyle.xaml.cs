/*
 * Provides a custom title bar that replaces a ShadowedWindow's standard frame, with its own
 * minimize, maximize/restore and close buttons, and hosts XAML content in an inner grid. The
 * window must be attached once through MainWindow before any button is used, because every handler
 * dereferences it. The min/max button's mode is kept in step with the window state on activation,
 * during drags and after each toggle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using AbGui;
using AbSettings;
using Cursors = System.Windows.Input.Cursors;
using UserControl = System.Windows.Controls.UserControl;

namespace Everdoc
{
	[Localizability(LocalizationCategory.Ignore),ContentProperty("Children")]
	public partial class CustomWindowStyle : UserControl
	{
		public CustomWindowStyle()
		{
			this.InitializeComponent();
		}

		ShadowedWindow m_mainWindow = null;

		private void MinimizeButton_MouseUp(object sender, MouseButtonEventArgs e)
		{
			m_mainWindow.WindowState = System.Windows.WindowState.Minimized;
		}

		private void CloseButton_MouseUp(object sender, MouseButtonEventArgs e)
		{
			m_mainWindow.Close();
		}


		private void m_minMaxBox_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// The mode names the action the button performs next: in maximize mode it maximizes
			// and switches to normal, and in normal mode it restores and switches back.
			if (this.m_minMaxBox.Modus == MinMaxButton.ModusTyps.maximize)
			{
				m_mainWindow.WindowState = System.Windows.WindowState.Maximized;
				this.m_minMaxBox.Modus = MinMaxButton.ModusTyps.normal;
			}
			else
			{
				m_mainWindow.WindowState = System.Windows.WindowState.Normal;
				this.m_minMaxBox.Modus = MinMaxButton.ModusTyps.maximize;
			}
		}
		

		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public System.Windows.Controls.UIElementCollection Children
		{
			get
			{
				return m_grid.Children;
			}
		}

		public bool HasCloseBox
		{
			get
			{
				// A hidden box still counts as present; the getter reports false only for
				// Collapsed.
				return this.m_closeBox.Visibility != Visibility.Collapsed;
			}
			set
			{
				if (value == true)
					this.m_closeBox.Visibility = Visibility.Visible;
				else
					this.m_closeBox.Visibility = Visibility.Collapsed;
			}
		}
		public bool HasMinimizeBox
		{
			get
			{
				return this.m_minBox.Visibility != Visibility.Collapsed;
			}
			set
			{
				if (value == true)
					this.m_minBox.Visibility = Visibility.Visible;
				else
					this.m_minBox.Visibility = Visibility.Collapsed;
			}
		}
		public bool HasMinimizeMaximizeBox
		{
			get
			{
				return this.m_minMaxBox.Visibility != Visibility.Collapsed;
			}
			set
			{
				if (value == true)
					this.m_minMaxBox.Visibility = Visibility.Visible;
				else
					this.m_minMaxBox.Visibility = Visibility.Collapsed;
			}
		}
		
		public ShadowedWindow MainWindow
		{
			get
			{
				return m_mainWindow;
			}
			set
			{
				// A second assignment throws, so the handlers below are never attached twice.
				if (m_mainWindow != null)
					throw new Exception();

				m_mainWindow = value;
				m_mainWindow.InitiResizer();
				m_mainWindow.WindowMoveElement = m_move;
				// The standard borders are removed so that this control serves as the window's
				// frame.
				m_mainWindow.WindowStyle = System.Windows.WindowStyle.None;
				// Both handlers set full opacity, so activation does not change the title color.
				m_mainWindow.Deactivated += (a, b) => { m_titleColor.Opacity = 1.0;  };
				m_mainWindow.Activated += (a, b) => { m_titleColor.Opacity = 1.0; };
				m_mainWindow.Activated += (a, b) => { UpdateMinMaxButton(); };
				
				UpdateMinMaxButton();
			}
		}

		void UpdateMinMaxButton()
		{
			if (m_mainWindow.WindowState == WindowState.Maximized)
			{
				this.m_minMaxBox.Modus = MinMaxButton.ModusTyps.normal;
			}
			else
			{
				this.m_minMaxBox.Modus = MinMaxButton.ModusTyps.maximize;
			}
		}

		private void m_move_MouseMove(object sender, MouseEventArgs e)
		{
			// The mode is refreshed during left-button drags over the move area, since moving can
			// change the window state.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				UpdateMinMaxButton();
			}
		}

		private void m_move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A double click on the move area toggles maximize the same way the button does.
			if (e.ClickCount == 2)
			{
				m_minMaxBox_MouseUp(sender, e);
			}
		}
	}
}
