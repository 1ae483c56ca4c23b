using System;
using System.Collections.ObjectModel;

namespace ElneTro.ViewModels
{
    /// <summary>
    /// One image of the home page's carousel.
    /// </summary>
    public class ScrollImage
    {
        public Uri Url { get; set; }
    }

    /// <summary>
    /// Home page: the carousel of the group's images.
    /// </summary>
    public class HomeViewModel : BaseViewModel
    {
        private string remoteImageUrl;

        public ObservableCollection<ScrollImage> ScrollImageUrl { get; }

        /// <summary>
        /// The comma-separated image links. Setting it refills ScrollImageUrl, one image per link.
        /// </summary>
        public string RemoteImageUrl
        {
            get => remoteImageUrl;
            set => SetProperty(ref remoteImageUrl, value, onChanged: LoadImages);
        }

        public HomeViewModel()
        {
            Title = "Home";
            ScrollImageUrl = new ObservableCollection<ScrollImage>();
        }

        void LoadImages()
        {
            ScrollImageUrl.Clear();

            if (string.IsNullOrEmpty(remoteImageUrl))
                return;

            foreach (var link in remoteImageUrl.Split(','))
            {
                if (Uri.TryCreate(link.Trim(), UriKind.Absolute, out Uri url))
                    ScrollImageUrl.Add(new ScrollImage { Url = url });
            }
        }
    }
}
