namespace ElneTro.Models
{
    /// <summary>
    /// The position of the device's IP address, as the geo-IP service answers.
    /// </summary>
    public class GeoIP
    {
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
