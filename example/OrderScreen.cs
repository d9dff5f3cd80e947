using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AppLogicBaseCustomization.Example
{
    /// <summary>
    /// A screen over its field values; writes what it is set and what is clicked.
    /// </summary>
    public class OrderScreen : IMScreenCustomizationServices
    {
        private Dictionary<string, object> myFields = new Dictionary<string, object>();
        private IMScreenCustomizationEvents myEvents;
        private TextWriter myOutput;

        public OrderScreen(string id, TextWriter output)
        {
            Id = id;
            myOutput = output;
            ExternalScreenFields = new Dictionary<string, object>();
        }

        public string Id { get; private set; }
        public Dictionary<string, object> ExternalScreenFields { get; set; }

        public void SetupCustomization(PageCustomizationInfo customInfo, IMScreenCustomizationEvents screenEvents)
        {
            myEvents = screenEvents;
        }

        public object Customization_GetFieldValue(string screenFieldname)
        {
            object ret;
            myFields.TryGetValue(screenFieldname, out ret);
            return ret;
        }

        public void Customization_SetFieldValue(string screenFieldname, object value)
        {
            myFields[screenFieldname] = value;
            myOutput.WriteLine("set {0} = {1}", screenFieldname, Describe(value));
        }

        public void Customization_Click(string screenItemID)
        {
            myOutput.WriteLine("click {0}", screenItemID);
        }

        /// <summary>
        /// A copy, so that the manager's request does not change the screen.
        /// </summary>
        public Dictionary<string, object> Customization_GetFieldValues()
        {
            return new Dictionary<string, object>(myFields);
        }

        /// <summary>
        /// Copies the screen's values of the app logic's protected fields into them.
        /// </summary>
        public void UpdateProtectedFields()
        {
            foreach (string name in myEvents.ProtectedFields.Keys.Where(myFields.ContainsKey).ToList())
                myEvents.ProtectedFields[name] = myFields[name];
        }

        /// <summary>
        /// A value with its type; a data repeater's columns one by one.
        /// </summary>
        public static string Describe(object value)
        {
            Dictionary<string, List<object>> columns = value as Dictionary<string, List<object>>;
            if (columns != null)
                return string.Join("; ", columns.Select(c => c.Key + ": " + string.Join(", ", c.Value)));
            return value == null ? "null" : string.Format("{0} ({1})", value, value.GetType().Name);
        }
    }
}
