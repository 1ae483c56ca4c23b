using Newtonsoft.Json;

namespace ElneTro.Models
{
    /// <summary>
    /// One restaurant location, as the locations address returns it.
    /// </summary>
    public class RemoteJson
    {
        public string Id { get; set; }
        public string LocationName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }

        /// <summary>
        /// The position as "lat,lon", latitude first.
        /// </summary>
        public string Location { get; set; }
        public string Lat => Location.Split(',')[0];
        public string Lon => Location.Split(',')[1];

        public string Phone { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// One comma-separated entry per day, Monday first.
        /// </summary>
        public string Hours { get; set; }
        public string WebsiteURL { get; set; }

        /// <summary>
        /// Comma-separated links to the location's social pages.
        /// </summary>
        public string SocialURL { get; set; }
        public string Directions { get; set; }
        public bool PreferredLocation { get; set; }
        public string ShortUrl { get; set; }
        public string MenuUrl => App.MenuBaseUrl + ShortUrl;
        public string OrderUrl => App.OrderBaseUrl + ShortUrl;

        /// <summary>
        /// The group's short URL.
        /// </summary>
        public string OrgUrl { get; set; }

        /// <summary>
        /// Comma-separated links of the images the home page shows.
        /// </summary>
        public string OrgAppImgUrls { get; set; }
        public string AppAppleID { get; set; }
        public bool IsHiringEnabled { get; set; }
        public bool CanDineIn { get; set; }
        public bool CanOrder { get; set; }

        /// <summary>
        /// The restaurant id the order site puts in its checkout address.
        /// </summary>
        public string RUID { get; set; }

        /// <summary>
        /// Miles from the user's position, worked out by the data store.
        /// </summary>
        [JsonIgnore]
        public double DistanceFromMe { get; set; }
    }
}
