// Stand-in for MahApps.Metro's ProgressRing (MahApps.Metro is not served here):
// a ring that turns while IsActive is true and is hidden otherwise.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MahApps.Metro.Controls
{
    public class ProgressRing : ContentControl
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(ProgressRing),
            new PropertyMetadata(true, (d, e) => ((ProgressRing)d).UpdateState()));

        private readonly RotateTransform rotation = new RotateTransform();

        public ProgressRing()
        {
            Width = 40;
            Height = 40;
            Content = new Ellipse
            {
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 4,
                StrokeDashArray = new DoubleCollection { 6, 3 },
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = rotation
            };
            UpdateState();
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private void UpdateState()
        {
            Visibility = IsActive ? Visibility.Visible : Visibility.Collapsed;
            DoubleAnimation turn = IsActive ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever } : null;
            rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
        }
    }
}
