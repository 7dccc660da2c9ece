// Stand-in for the pickers of ColorPickerExtraLib (a colour picker library that is not served): a row
// of standard colours and a field for any colour as #AARRGGBB or a colour name. Both raise ColorChanged
// when the user picks a colour; setting SelectedColor from code raises nothing.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ColorPickerExtraLib.Controls
{
    public abstract class ColorPickerBase : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(ColorPickerBase),
                new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly RoutedEvent ColorChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(ColorChanged), RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(ColorPickerBase));

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public event RoutedEventHandler ColorChanged
        {
            add => AddHandler(ColorChangedEvent, value);
            remove => RemoveHandler(ColorChangedEvent, value);
        }

        protected void PickColor(Color color)
        {
            SelectedColor = color;
            RaiseEvent(new RoutedEventArgs(ColorChangedEvent, this));
        }
    }

    /// <summary>A row of standard colours; a click picks one.</summary>
    public class StandardColorPicker : ColorPickerBase
    {
        private static readonly Color[] Palette =
        {
            Colors.Black, Colors.Gray, Colors.White, Colors.Red, Colors.Orange, Colors.Yellow,
            Colors.Green, Colors.Teal, Colors.Blue, Colors.Purple, Colors.Brown, Colors.Pink
        };

        public StandardColorPicker()
        {
            var panel = new WrapPanel { MaxWidth = 6 * 24 };
            foreach (var color in Palette)
            {
                var swatch = new Button
                {
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(2),
                    Background = new SolidColorBrush(color),
                    ToolTip = color.ToString()
                };
                swatch.Click += (s, e) => PickColor(color);
                panel.Children.Add(swatch);
            }
            Content = panel;
        }
    }

    /// <summary>A field for any colour; Enter picks what it holds.</summary>
    public class AdvancedColorPicker : ColorPickerBase
    {
        private readonly TextBox _input = new TextBox { MinWidth = 120 };

        public AdvancedColorPicker()
        {
            _input.Text = SelectedColor.ToString();
            _input.KeyDown += Input_KeyDown;
            Content = _input;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectedColorProperty)
            {
                _input.Text = e.NewValue.ToString();
            }
        }

        private void Input_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            try
            {
                PickColor((Color)ColorConverter.ConvertFromString(_input.Text.Trim()));
            }
            catch (FormatException)
            {
                _input.Text = SelectedColor.ToString();
            }
        }
    }
}
