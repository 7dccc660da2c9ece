// Stand-in for the feature flags of AbCommons.Models.AppInformation (maker's AbCommons library).
namespace AbCommons.Models
{
    public class AppFeatures
    {
        public bool LiteRegistration { get; set; }

        public bool Advertisements { get; set; }

        public bool TipScreen { get; set; }

        /// <summary>Whether the product's use runs out.</summary>
        public bool Expires { get; set; }
    }
}
