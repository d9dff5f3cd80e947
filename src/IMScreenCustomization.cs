using System;
using System.Collections.Generic;

namespace AppLogicBaseCustomization
{
    /// <summary>
    /// Implemented by a screen's app logic to run customization events and provide values for user
    /// queries.
    /// </summary>
    public interface IMScreenCustomizationEvents
    {
        /// <summary>
        /// Run defined customization event
        /// </summary>
        /// <param name="screenID">Id of Screen</param>
        /// <param name="eventName">Event name</param>
        /// <param name="targetScreen">Target screen object (can be self)</param>
        /// <param name="innerDelegate">Delegate to run inside of transaction (if within a transaction)</param>
        /// <returns>Always false</returns>
        bool Customization_Event (string screenID, string eventName, IMScreenCustomizationServices targetScreen, Action innerDelegate = null);

        /// <summary>
        /// Get custom event data
        /// </summary>
        /// <param name="screenID">Id of Screen</param>
        /// <returns>Dict of field names and current object values</returns>
        Dictionary<string, object> Customization_GetALObjectValues(string screenID);

        /// <summary>
        /// Run a customization event in a datarepeater (only works for step datarepeaters)
        /// </summary>
        /// <param name="screenID">Id of Screen</param>
        /// <param name="eventName">Event Name</param>
        /// <returns>Refresh callback of keys in table to refresh</returns>
        List<string> Customization_InternalDataRepeaterEvent(string screenID, string eventName);

        /// <summary>
        /// Values that are always sent to user queries when not already present, and that result
        /// columns with the same name update.
        /// </summary>
        Dictionary<string, object> ProtectedFields { get; set; }
}

    /// <summary>
    /// Implemented by screens to read, set and click their items during customization.
    /// </summary>
    public interface IMScreenCustomizationServices
    {        
        /// <summary>
        /// Indicate that the customization services are available
        /// </summary>
        /// <param name="customInfo"></param>
        /// <param name="screenEvents"></param>
        void SetupCustomization(
                AppLogicBaseCustomization.PageCustomizationInfo customInfo,
                AppLogicBaseCustomization.IMScreenCustomizationEvents screenEvents);

        /// <summary>
        /// Get value of screen field for use in user query
        /// </summary>
        /// <param name="screenFieldname">Name of field on screen</param>
        /// <returns>Value of field on screen</returns>
        object Customization_GetFieldValue(string screenFieldname);

        /// <summary>
        /// Set value of screen field from user query results
        /// </summary>
        /// <param name="screenFieldname">Name of field on screen</param>
        /// <param name="value">Value to update field on screen</param>
        void Customization_SetFieldValue(string screenFieldname, object value);

        /// <summary>
        /// Clicks a datarepeater item, control, or other named item on screen
        /// </summary>
        /// <param name="screenItemID">Name of item to click</param>
        void Customization_Click(string screenItemID);
		
		/// <summary>
		/// Screen field values sent first as user query parameters; these win over app logic values
		/// with the same name.
		/// </summary>
		Dictionary<string, object> Customization_GetFieldValues();
		void UpdateProtectedFields();
		string Id { get; }
		/// <summary>
		/// Fields from outside the screen, sent only where no screen, app logic or protected value
		/// has the same name.
		/// </summary>
		Dictionary<string, object> ExternalScreenFields { get; set; }
    }
}
