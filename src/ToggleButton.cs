using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SSDScopeApp
{
    /// <summary>
    /// An on/off switch: a track with a dot that sits on the right when on. A click flips it
    /// before the owner's MouseLeftButtonDown handlers run, so they read the new Toggled.
    /// </summary>
    public class ToggleButton : UserControl
    {
        private readonly Border track;

        public ToggleButton()
        {
            Dot = new Ellipse { Width = 16, Height = 16, Margin = new Thickness(2), Fill = Brushes.White };
            track = new Border { Width = 40, Height = 20, CornerRadius = new CornerRadius(10), Child = Dot };
            Content = track;
            setToggleStatus(false);
        }

        public Shape Dot { get; }

        public bool Toggled { get; private set; }

        public void setToggleStatus(bool toggled)
        {
            Toggled = toggled;
            Dot.HorizontalAlignment = toggled ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            track.Background = toggled ? new SolidColorBrush(Color.FromRgb(0xD0, 0x02, 0x1B)) : Brushes.Gray;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            setToggleStatus(!Toggled);
            base.OnMouseLeftButtonDown(e);
        }
    }
}
