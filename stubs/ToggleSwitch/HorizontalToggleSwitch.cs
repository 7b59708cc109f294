// Stand-in for the ToggleSwitch library (not served here): an on/off switch with a plain bool
// IsChecked that raises Checked or Unchecked when it changes, by click or by code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ToggleSwitch
{
    public class HorizontalToggleSwitch : UserControl
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked), typeof(bool), typeof(HorizontalToggleSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((HorizontalToggleSwitch)d).OnIsCheckedChanged()));

        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent(
            nameof(Checked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HorizontalToggleSwitch));

        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent(
            nameof(Unchecked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HorizontalToggleSwitch));

        private readonly Border track;
        private readonly Ellipse thumb = new Ellipse { Width = 16, Height = 16, Margin = new Thickness(2), Fill = Brushes.White };

        public HorizontalToggleSwitch()
        {
            track = new Border { Width = 40, Height = 20, CornerRadius = new CornerRadius(10), Child = thumb };
            Content = track;
            ShowState();
        }

        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        public event RoutedEventHandler Unchecked
        {
            add { AddHandler(UncheckedEvent, value); }
            remove { RemoveHandler(UncheckedEvent, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            IsChecked = !IsChecked;
        }

        private void OnIsCheckedChanged()
        {
            ShowState();
            RaiseEvent(new RoutedEventArgs(IsChecked ? CheckedEvent : UncheckedEvent, this));
        }

        private void ShowState()
        {
            thumb.HorizontalAlignment = IsChecked ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            track.Background = IsChecked ? Brushes.SeaGreen : Brushes.Gray;
        }
    }
}
