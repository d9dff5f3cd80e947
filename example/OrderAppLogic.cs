/*
 * Passes each screen callback of the Orders page to the shared CustomizationManager, handing over
 * the page info and screen it was built with and itself as the source of exposed and protected
 * values. Customization_Event keeps the manager's result in LastResult before any inner delegate
 * runs. The other two callbacks return the manager's answer unchanged.
 */
using System;
using System.Collections.Generic;

namespace AppLogicBaseCustomization.Example
{
    /// <summary>
    /// The Orders page's app logic: exposes values to the user queries and runs their events.
    /// </summary>
    public class OrderAppLogic : IMScreenCustomizationEvents
    {
        private CustomizationManager myManager;
        private PageCustomizationInfo myInfo;
        private IMScreenCustomizationServices myScreen;

        public OrderAppLogic(CustomizationManager manager, PageCustomizationInfo info, IMScreenCustomizationServices screen)
        {
            myManager = manager;
            myInfo = info;
            myScreen = screen;
            // When no screen field is named Customer, a query's @Customer takes this exposed
            // value, which the tests see printed as Customer = ACME.
            Customer = "ACME";
            // Total starts as a decimal, but the Save test expects the query's Total, a long, to
            // replace it.
            ProtectedFields = new Dictionary<string, object> { { "Total", 0m } };
        }

        [CustomExposedProperty("Customer")]
        public string Customer { get; set; }

        /// <summary>
        /// The second argument restricts the property to screen Orders; in the request test this
        /// North wins over a protected Warehouse.
        /// </summary>
        [CustomExposedProperty("Warehouse", "Orders")]
        public string Warehouse { get { return "North"; } }

        public Dictionary<string, object> ProtectedFields { get; set; }

        /// <summary>
        /// The result of the last Customization_Event.
        /// </summary>
        public CustomizationEventResult LastResult { get; private set; }

        public bool Customization_Event(string screenID, string eventName, IMScreenCustomizationServices targetScreen, Action innerDelegate = null)
        {
            // The constructor's screen supplies the values and targetScreen receives the results;
            // Program passes the same screen for both.
            LastResult = myManager.HandleCustomizationEvent(myInfo, eventName, myScreen, this, targetScreen);
            if (innerDelegate != null)
                innerDelegate();
            return false;
        }

        public Dictionary<string, object> Customization_GetALObjectValues(string screenID)
        {
            return myManager.GetALObjectValuesByAttributes(new object[] { this }, screenID);
        }

        public List<string> Customization_InternalDataRepeaterEvent(string screenID, string eventName)
        {
            return myManager.HandleDataRepeaterInternalCustomizationEvent(myInfo, eventName, myScreen, this);
        }
    }
}
