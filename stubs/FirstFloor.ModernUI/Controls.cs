// Stand-in for FirstFloor.ModernUI (not served here): the dialog, tab, frame, button and progress
// ring the page-based screens use, as plain WPF controls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using FirstFloor.ModernUI.Presentation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class SourceEventArgs : EventArgs
    {
        public SourceEventArgs(Uri source)
        {
            Source = source;
        }

        public Uri Source { get; }
    }

    /// <summary>Shows the XAML page that Source names; a page once loaded is shown again.</summary>
    public class ModernFrame : ContentControl
    {
        private readonly Dictionary<Uri, object> loaded = new Dictionary<Uri, object>();

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source), typeof(Uri), typeof(ModernFrame), new PropertyMetadata(null, (d, e) => ((ModernFrame)d).Load((Uri)e.NewValue)));

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Loads a page once and keeps it for the frame's lifetime, raising no Navigating,
        /// Navigated or NavigationFailed events and making no IContent calls, unlike the library's
        /// ModernFrame, which raises and makes these on navigation.
        /// </summary>
        private void Load(Uri source)
        {
            try
            {
                if (source != null && !loaded.ContainsKey(source))
                    loaded[source] = Application.LoadComponent(source);
                Content = source == null ? null : loaded[source];
            }
            catch (Exception ex)
            {
                Content = new TextBlock { Text = source + ": " + ex.Message, TextWrapping = TextWrapping.Wrap };
            }
        }
    }

    /// <summary>A row of link buttons over a frame that shows the selected link's page.</summary>
    public class ModernTab : DockPanel
    {
        /// <summary>
        /// There is no Layout property here, so the links are always a horizontal row of buttons,
        /// while the library's ModernTab can also show them as a list beside the content.
        /// </summary>
        public static readonly DependencyProperty SelectedSourceProperty = DependencyProperty.Register(
            nameof(SelectedSource), typeof(Uri), typeof(ModernTab), new PropertyMetadata(null, (d, e) => ((ModernTab)d).OnSelectedSourceChanged((Uri)e.NewValue)));

        private readonly StackPanel linkBar = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly ModernFrame frame = new ModernFrame();

        public ModernTab()
        {
            SetDock(linkBar, Dock.Top);
            Children.Add(linkBar);
            Children.Add(frame);
            Links.CollectionChanged += (s, e) => ShowLinks();
            Loaded += (s, e) =>
            {
                if (SelectedSource == null && Links.Count > 0) SelectedSource = Links[0].Source;
            };
        }

        public event EventHandler<SourceEventArgs> SelectedSourceChanged;

        public LinkCollection Links { get; } = new LinkCollection();

        public Uri SelectedSource
        {
            get { return (Uri)GetValue(SelectedSourceProperty); }
            set { SetValue(SelectedSourceProperty, value); }
        }

        private void OnSelectedSourceChanged(Uri source)
        {
            frame.Source = source;
            SelectedSourceChanged?.Invoke(this, new SourceEventArgs(source));
        }

        private void ShowLinks()
        {
            linkBar.Children.Clear();
            foreach (Link link in Links)
            {
                Button button = new Button { Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
                Link shown = link;
                button.Click += (s, e) => SelectedSource = shown.Source;
                ShowLink(button, shown);
                shown.PropertyChanged += (s, e) => ShowLink(button, shown);
                linkBar.Children.Add(button);
            }
        }

        private static void ShowLink(Button button, Link link)
        {
            StackPanel content = new StackPanel { Orientation = Orientation.Horizontal };
            if (link.ImageSource != null) content.Children.Add(new Image { Source = link.ImageSource, Width = 24, Height = 24 });
            content.Children.Add(new TextBlock { Text = link.DisplayName ?? link.Source?.ToString(), Margin = new Thickness(4, 0, 0, 0) });
            button.Content = content;
            button.Foreground = ToBrush(link.DisplayNameColor) ?? SystemColors.ControlTextBrush;
            button.Background = ToBrush(link.TabSelectColor) ?? SystemColors.ControlBrush;
        }

        private static Brush ToBrush(string color)
        {
            try
            {
                return string.IsNullOrEmpty(color) ? null : (Brush)new BrushConverter().ConvertFromString(color);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A plain Button in this stub, while the library's ModernButton draws a round icon button and
    /// has properties such as IconData and EllipseDiameter that this class does not define.
    /// </summary>
    public class ModernButton : Button
    {
    }

    /// <summary>An indeterminate progress bar that is shown only while IsActive.</summary>
    public class ModernProgressRing : ContentControl
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(ModernProgressRing), new PropertyMetadata(false, (d, e) => ((ModernProgressRing)d).UpdateState()));

        public ModernProgressRing()
        {
            Content = new ProgressBar { IsIndeterminate = true, Height = 8, VerticalAlignment = VerticalAlignment.Center };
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
        }
    }

    /// <summary>
    /// A dialog window with a row of buttons under its content. OkButton, CancelButton and
    /// CloseButton close it (after their Click handlers) and set MessageBoxResult.
    /// </summary>
    public class ModernDialog : Window
    {
        public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register(
            nameof(Buttons), typeof(IEnumerable<Button>), typeof(ModernDialog));

        private const string DialogTemplate =
            "<ControlTemplate TargetType='Window' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
            "<Border Background='{TemplateBinding Background}'><AdornerDecorator><DockPanel Margin='16'>" +
            "<ItemsControl DockPanel.Dock='Bottom' HorizontalAlignment='Right' Margin='0,16,0,0' ItemsSource='{Binding Buttons, RelativeSource={RelativeSource TemplatedParent}}'>" +
            "<ItemsControl.ItemsPanel><ItemsPanelTemplate><StackPanel Orientation='Horizontal'/></ItemsPanelTemplate></ItemsControl.ItemsPanel></ItemsControl>" +
            "<ContentPresenter/></DockPanel></AdornerDecorator></Border></ControlTemplate>";

        public ModernDialog()
        {
            Template = (ControlTemplate)XamlReader.Parse(DialogTemplate);
            Background = SystemColors.WindowBrush;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            OkButton = CreateButton("OK", MessageBoxResult.OK, true, false);
            CancelButton = CreateButton("Cancel", MessageBoxResult.Cancel, false, true);
            CloseButton = CreateButton("Close", MessageBoxResult.None, false, false);
            YesButton = CreateButton("Yes", MessageBoxResult.Yes, true, false);
            NoButton = CreateButton("No", MessageBoxResult.No, false, false);
            Buttons = new[] { CloseButton };
        }

        public Button OkButton { get; }
        public Button CancelButton { get; }
        public Button CloseButton { get; }
        /// <summary>
        /// YesButton and NoButton are private here, so only ShowMessage can put them on a dialog,
        /// while the library's ModernDialog exposes them publicly, like OkButton.
        /// </summary>
        private Button YesButton { get; }
        private Button NoButton { get; }

        public MessageBoxResult MessageBoxResult { get; private set; } = MessageBoxResult.None;

        public IEnumerable<Button> Buttons
        {
            get { return (IEnumerable<Button>)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        public static MessageBoxResult ShowMessage(string text, string title, MessageBoxButton button)
        {
            ModernDialog dialog = new ModernDialog
            {
                Title = title,
                Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 }
            };
            switch (button)
            {
                case MessageBoxButton.OKCancel: dialog.Buttons = new[] { dialog.OkButton, dialog.CancelButton }; break;
                case MessageBoxButton.YesNo: dialog.Buttons = new[] { dialog.YesButton, dialog.NoButton }; break;
                default: dialog.Buttons = new[] { dialog.OkButton }; break;
            }
            Window owner = Application.Current?.MainWindow;
            if (owner != null && owner.IsVisible) dialog.Owner = owner;
            dialog.ShowDialog();
            return dialog.MessageBoxResult;
        }

        private Button CreateButton(string text, MessageBoxResult result, bool isDefault, bool isCancel)
        {
            // A command runs after the button's Click handlers, so they can still keep the dialog open.
            return new Button
            {
                Content = text,
                MinWidth = 80,
                Margin = new Thickness(4, 0, 0, 0),
                IsDefault = isDefault,
                IsCancel = isCancel,
                Command = new CloseCommand(this, result)
            };
        }

        private class CloseCommand : ICommand
        {
            private readonly ModernDialog dialog;
            private readonly MessageBoxResult result;

            public CloseCommand(ModernDialog dialog, MessageBoxResult result)
            {
                this.dialog = dialog;
                this.result = result;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                dialog.MessageBoxResult = result;
                dialog.Close();
            }
        }
    }
}
