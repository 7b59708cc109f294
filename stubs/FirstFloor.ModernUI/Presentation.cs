// Stand-in for FirstFloor.ModernUI (a customised fork; not served here): the link type of its tabs,
// with the fork's colour and image properties.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://firstfloorsoftware.com/ModernUI", "FirstFloor.ModernUI.Presentation")]
[assembly: XmlnsDefinition("http://firstfloorsoftware.com/ModernUI", "FirstFloor.ModernUI.Windows.Controls")]

namespace FirstFloor.ModernUI.Presentation
{
    public class Link : INotifyPropertyChanged
    {
        private Uri source;
        private string displayName;
        private string displayNameColor;
        private string tabSelectColor;
        private ImageSource imageSource;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter raises PropertyChanged even when the value is unchanged, unlike the
        /// library's Link, which raises it only on a change, and ModernTab rebuilds the link's
        /// button each time.
        /// </summary>
        public Uri Source { get { return source; } set { source = value; Changed(nameof(Source)); } }
        public string DisplayName { get { return displayName; } set { displayName = value; Changed(nameof(DisplayName)); } }
        public string DisplayNameColor { get { return displayNameColor; } set { displayNameColor = value; Changed(nameof(DisplayNameColor)); } }
        public string TabSelectColor { get { return tabSelectColor; } set { tabSelectColor = value; Changed(nameof(TabSelectColor)); } }
        public ImageSource ImageSource { get { return imageSource; } set { imageSource = value; Changed(nameof(ImageSource)); } }

        private void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class LinkCollection : ObservableCollection<Link>
    {
    }
}
