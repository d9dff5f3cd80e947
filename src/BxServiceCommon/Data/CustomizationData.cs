using System.Collections.Generic;

namespace BxServiceCommon.Data
{
    /// <summary>
    /// Customization data of one mobile program, as the service hands it out.
    /// </summary>
    public class CustomizationData
    {
        public string MobileProgramID { get; set; }
        public List<CustomScreenField> ScreenFields { get; set; }

        /// <summary>
        /// Names of the service's user queries.
        /// </summary>
        public List<string> UserQueries { get; set; }
        public List<CustomSortingMethod> CustomSortingMethods { get; set; }
    }

    public class CustomScreenField
    {
        public string Screen { get; set; }
    }

    public class CustomSortingMethod
    {
        public string Screen { get; set; }
        public string DataRepeater { get; set; }
        public int Index { get; set; }
    }
}
