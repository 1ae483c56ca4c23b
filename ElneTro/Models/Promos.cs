using System.Collections.Generic;

namespace ElneTro.Models
{
    /// <summary>
    /// One deal, as the promos address returns it.
    /// </summary>
    public class Promos
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Details { get; set; }
        public string HowToRedeem { get; set; }
        public string TermsAndConditions { get; set; }

        /// <summary>
        /// Ids of the locations the deal is good at. When null, RestId says where.
        /// </summary>
        public List<string> ValidLocations { get; set; }
        public string RestId { get; set; }

        /// <summary>
        /// Coupon code to the comma-separated ids of the locations it is good at.
        /// </summary>
        public Dictionary<string, string> ValidCombined { get; set; } = new Dictionary<string, string>();
    }
}
