/*
 * Holds one page's customization: custom fields, sorting methods grouped by data repeater, and the
 * query names of its enabled events.
 */
using System.Collections.Generic;
using BxServiceCommon.Data;
namespace AppLogicBaseCustomization
{
    public class PageCustomizationInfo
    {
        public string MobileProgramID { get; set; }
        public string PageID { get; set; }
        public List<CustomScreenField> CustomFields { get; set; }
		public Dictionary<string, List<CustomSortingMethod>> CustomSortingMethods { get; set; }
		public List<string> Events { get; set; }

		public string EventUserQueryName(string eventName)
		{
			// For example, program P, page Order and event Save give P_Order_Save.
			return string.Format("{0}_{1}_{2}", MobileProgramID, PageID, eventName);
		}
    }
}
