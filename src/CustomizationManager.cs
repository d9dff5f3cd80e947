/*
 * Turns server-side customization data into per-screen settings and runs user queries for screen
 * events, then applies their results back to the screen. Load or DownloadCustomizationData must
 * fill the customization data before GetCustomizationForPage is called. GetCustomizationForPage
 * filters custom fields, event query names and sorting methods for one page. The event handlers
 * build a request in GetCustomizationRequest from screen fields, application-logic values,
 * protected fields and external fields, then execute it through the service functions. Special
 * result columns carry messages, clicks and print settings; dotted columns fill data repeaters;
 * other columns set screen fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using BxServiceCommon.Data;

namespace AppLogicBaseCustomization
{
    public class CustomizationManager
    {
		/// <summary>
		/// When true, every GetCustomizationForPage call downloads the customization data again
		/// before building the page info.
		/// </summary>
		protected bool IsDebugMode { get; set; }
		protected Dictionary<string, PageCustomizationInfo> myCustomScreens;		
		protected ICustomServiceFunctions myServiceFunctions;
		protected bool myLoaded;
        protected string myApplicationID;
        /// <summary>
        /// Holds the last data returned by the service. It is null until Load or
        /// DownloadCustomizationData runs, and GetCustomizationForPage reads it without a null
        /// check.
        /// </summary>
        protected CustomizationData myCustomizationData;

        protected const string APPDATA_SUBDIR = "BXMobile";

        /// <summary>
        /// Joins the values of list items into one string, and in a Click$ value separates item
        /// IDs; for example, items 1 and 2 give "1##2".
        /// </summary>
        public const string LISTSEPARATOR = "##";

        /// <summary>
        /// HandleCustomizationEvent handles result columns with these names itself instead of
        /// writing them to screen fields.
        /// </summary>
        public const string RESULTCOLUMNNAME_MESSAGE = "Message$";
        public const string RESULTCOLUMNNAME_MESSAGE_TYPE = "MessageType$";
        public const string RESULTCOLUMNNAME_CLICK = "Click$";

		public const string MSG_WARNINGPREFIX = "[W]";
		public const string MSG_CLICKPREFIX = "[CLICK]";

        /// <summary>
        /// A column prefixed Print_ becomes a named print parameter; for example, Print_Order adds
        /// a parameter named Order.
        /// </summary>
        public const string RESULTCOLUMNNAME_PRINTLAYOUT = "PrintLayout$";
        public const string RESULTCOLUMNNAME_PRINTVARPREFIX = "Print_";
        public const string RESULTCOLUMNNAME_PRINTCOPIES = "PrintCopies$";
        public const string RESULTCOLUMNNAME_PRINTPRINTER = "PrintPrinter$";

        /// <summary>
        /// These codes are read from the MessageType$ column. Any other non-null code, including E,
        /// gives Error.
        /// </summary>
        public const string MESSAGETYPE_ERROR = "E";
        public const string MESSAGETYPE_WARNING = "W";
        public const string MESSAGETPYE_INFORMATION = "I";
        public const string MESSAGETPYE_MESSAGE = "IM";
        public const string MESSAGETPYE_YESNOMESSAGE = "YM";
        public const string MESSAGETPYE_ERRORMESSAGE = "EM";
        public const string MESSAGETPYE_WARNINGMESSAGE = "WM";

        /// <summary>
        /// A result column whose name contains this separator, such as Lines.Qty, belongs to the
        /// data repeater named by the text before the first dot.
        /// </summary>
        public const string COLNAME_DATAREPEATERSEPARATOR = ".";

        /// <summary>
        /// The data is not downloaded here; Load downloads it at start-up, and in debug mode every
        /// GetCustomizationForPage downloads it again.
        /// </summary>
        public CustomizationManager (ICustomServiceFunctions serviceFunctions, string applicationID, bool isDebugMode)
        {
			myServiceFunctions = serviceFunctions;
			myApplicationID = applicationID;
			myLoaded = false;
            IsDebugMode = isDebugMode;
		}

        /// <summary>
        /// Called on application startup to load customizations
        /// </summary>
        public void Load ()
        {
            // myLoaded is set only after the download returns, so an exception from the service
            // leaves it false.
            DownloadCustomizationData();
            myLoaded = true;
        }

        /// <summary>
        /// Get page customization information from config file or from service
        /// </summary>
        /// <param name="pageID">Page identifier is the name of the screen</param>
        /// <returns>Page customization</returns>
        public PageCustomizationInfo GetCustomizationForPage (string pageID)
        {
			// In debug mode each call fetches the data again, so changes made on the server show
			// up on the next page request.
			if (IsDebugMode) DownloadCustomizationData();
            PageCustomizationInfo ret = new PageCustomizationInfo();
            ret.PageID = pageID;
			ret.MobileProgramID = myCustomizationData.MobileProgramID;
			ret.CustomFields = myCustomizationData.ScreenFields.Where(x=>x.Screen == pageID).ToList();
			// The match is a prefix test on MobileProgramID, underscore and page ID, the same form
			// EventUserQueryName builds. For program P and page Order, a query named
			// P_OrderLines_Save is also taken.
			ret.Events = myCustomizationData.UserQueries.Where(x=>x.StartsWith(myCustomizationData.MobileProgramID + "_" + pageID)).ToList();
            ret.CustomSortingMethods = new Dictionary<string, List<CustomSortingMethod>>();
            // When sorting methods are absent, the dictionary is left empty rather than null.
            if (myCustomizationData.CustomSortingMethods != null)
            {
                // Methods are sorted by Index before grouping, so each data repeater's list stays
                // in ascending Index order.
                foreach (CustomSortingMethod csm in myCustomizationData.CustomSortingMethods.Where(x => x.Screen == pageID).OrderBy(x=>x.Index))
                {
                    if (!ret.CustomSortingMethods.ContainsKey(csm.DataRepeater))
                        ret.CustomSortingMethods.Add(csm.DataRepeater, new List<CustomSortingMethod>());
                    ret.CustomSortingMethods[csm.DataRepeater].Add(csm);
                }
            }
            return ret;
        }


        public void DownloadCustomizationData()
        {
            // Replaces the whole cached data object; nothing is merged with earlier data.
            myCustomizationData = myServiceFunctions.GetCustomizationDataFromServer();
        }

		private void UpdateFromServer(CustomizationData cdata)
		{
		}

        /// <summary>
        /// Collects values from every given object, reading public and non-public instance
        /// properties marked CustomExposedProperty whose screen list holds screenID or "*".
        /// </summary>
        public Dictionary<string, object> GetALObjectValuesByAttributes(object[] appLogicObjects, string screenID)
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            foreach (object appLogicObject in appLogicObjects)
            {
                foreach (PropertyInfo pi in appLogicObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    // Only the first matching attribute is read. A null ScreenIDs array causes the
                    // property to be skipped.
                    var attrs = pi.GetCustomAttributes(typeof(AppLogicBaseCustomization.CustomExposedProperty), false);
                    if (attrs.Length > 0)
                    {
                        string[] sIDs = (attrs[0] as AppLogicBaseCustomization.CustomExposedProperty).ScreenIDs;
                        if (sIDs != null && (sIDs.Contains(screenID) || sIDs.Contains(AppLogicBaseCustomization.CustomExposedProperty.SCREENID_ALL)))
                        {
							// Keys are property names, so the same name on a later object takes
							// the place of the earlier one.
							GetObjectPropertyValue(appLogicObject, pi, ret);
                        }
                    }
                }
            }
            return ret;
        }

		/// <summary>
		/// Writes into objValues rather than returning. Plain values go under the property name;
		/// lists and other objects go under Name.SubName keys.
		/// </summary>
		public void GetObjectPropertyValue(object appLogicObject, PropertyInfo propertyInfo, Dictionary<string, object> objValues)
		{
			// Passing null index arguments reads a non-indexed property. Exceptions from the
			// getter propagate to the caller.
			object inst = propertyInfo.GetValue(appLogicObject, null);
			// Primitives, strings, decimals and dates go in as they are, null too; other values
			// are flattened into "Property.SubProperty" keys.
			if (IsPlainValue(inst != null ? inst.GetType() : propertyInfo.PropertyType))
			{
				//restricts usage to primitives, strings, decimals and dates.
				objValues[propertyInfo.Name] = inst;
			}
			else if (typeof(System.Collections.IList).IsAssignableFrom(propertyInfo.PropertyType) || propertyInfo.PropertyType.Name.StartsWith("List"))
			{
				// A null list adds no keys at all.
				if(inst != null)
				{
		    		System.Collections.IList list = (System.Collections.IList)inst;
		    		// i marks the first item, whose value starts the string instead of being
		    		// appended; for example, items "a" and "b" give "a##b".
		    		int i=0;
		    		foreach(var item in list)
		    		{
		    			// Every list item writes to the same "Property.SubProperty" keys, a plain
		    			// item to the property's own key; the index is not part of the key.
		    			if (item != null && IsPlainValue(item.GetType()))
		    				objValues[propertyInfo.Name] = i == 0 ? string.Concat(item) : string.Concat(objValues[propertyInfo.Name], LISTSEPARATOR, item);
		    			else
		    				GetObjectAllPropertyFields(propertyInfo, propertyInfo.Name, item, objValues, true);
		    			i+=1;
		    		}
		    	}
			}
    		else
			{
				// A null object still adds keys, one per property of the declared type, each with
				// a null value.
				GetObjectAllPropertyFields(propertyInfo, propertyInfo.Name, inst, objValues, false);								
			}
		}  

		private static bool IsPlainValue(Type type)
		{
			// Unwraps nullable types, so int? counts as plain just like int.
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
		}


		private void GetObjectAllPropertyFields(PropertyInfo propertyInfo, string basePropName, object inst, Dictionary<string, object> objValues, bool isList)
		{
			// For list items the item's runtime type is used. For a single object the runtime type
			// is used when the value is non-null, otherwise the declared property type.
			PropertyInfo[] properties = isList ? inst.GetType().GetProperties() : inst == null ? propertyInfo.PropertyType.GetProperties() : inst.GetType().GetProperties();
			// Indexers take arguments, so they are skipped.
			foreach (PropertyInfo pi in properties.Where(p => p.GetIndexParameters().Length == 0))
			{
				var o = inst == null ? null : pi.GetValue(inst, null);
				var valueToSave = basePropName + "." + pi.Name;
				// The first write creates the key with an empty string so list values can be
				// appended after it. Later list items add a separator first; for example, items
				// with Qty 2 and 5 give "2##5". For a single object any earlier value is
				// overwritten.
				if (!objValues.ContainsKey (valueToSave))
					objValues.Add (valueToSave, "");
				else if (isList)
					objValues [valueToSave] += LISTSEPARATOR;
				// List items' values are joined with LISTSEPARATOR; a single object's value is set
				// as it is.
				objValues [valueToSave] = isList ? string.Concat (objValues [valueToSave], o) : o;
			}
		}

        ///
        /// Handle 'Print_' columns in custom query
        ///
        private bool ResultHandlePrintColumn(string columnName, string val, string valtype, ref UserPrintingRequest printData)
        {
            // Returns true for the layout, copies, printer and "Print_" prefixed columns, false for
            // any other column.
            if (columnName == RESULTCOLUMNNAME_PRINTLAYOUT)
                printData.LayoutName = val;
            else if (columnName == RESULTCOLUMNNAME_PRINTCOPIES)
            {
                // A copies value that is null or does not parse falls back to one copy.
                try
                {
                    printData.Copies = int.Parse(val);
                }
                catch
                {
                    printData.Copies = 1;
                }
            }
            else if (columnName == RESULTCOLUMNNAME_PRINTPRINTER)
                printData.PrinterName = val;
            else if (columnName.StartsWith(RESULTCOLUMNNAME_PRINTVARPREFIX))
            {
                // Strips the prefix. For example, Print_Customer gives a parameter named Customer
                // with the column's type and its raw string value.
                string name = columnName.Substring(RESULTCOLUMNNAME_PRINTVARPREFIX.Length);
                printData.PrintParameters.Add(new UserQueryNamedParameter
                {
                    Name = name,
                    Type = valtype,
                    Value = val
                });
            }
            else
                return false;
            return true;
        }

        ///
        /// Handle UserQuery Results
        ///
        public CustomizationEventResult HandleCustomizationEvent(PageCustomizationInfo pinfo, 
		        string eventName, 
				IMScreenCustomizationServices screenServices,
				IMScreenCustomizationEvents alEvents,
				IMScreenCustomizationServices targetScreenServices)
        {
            // Any exception, whether from the query or from applying its results, becomes an Error
            // result carrying the exception message instead of propagating.
            try
            {
				// Only events whose query name GetCustomizationForPage listed for the page are
				// run. Any other event gives null, which callers must tell apart from a real
				// result.
				string userQueryName = pinfo.EventUserQueryName(eventName);
                if (!pinfo.Events.Contains(userQueryName))
                {
                    return null; // nothing to see here
                }

				// Get request
				UserQueryResults qres = ExecuteCustomizationUserQuery(pinfo, screenServices, targetScreenServices, alEvents, userQueryName);

                // Handle result
                CustomizationEventResult ret = new CustomizationEventResult { Message = null, ResultType = CustomizationEventResultType.Success };
				// Maps each repeater name to its column names, and each column name to that
				// column's values across all rows.
				Dictionary<string, Dictionary<string, List<object>>> dataRepeaterCols = new Dictionary<string,Dictionary<string,List<object>>>();
                // ResultHandlePrintColumn fills this. Printing happens only if a layout name
                // arrives and the service functions also implement printing.
                UserPrintingRequest printData = new UserPrintingRequest();
                string clickData = null;
                int i = 0;
                // Column names and types are matched by position; everything but data repeater
                // columns reads only the first row, or null when there are no rows.
                foreach (var columnName in qres.Header.ColumnNames)
                {
					string columnType = qres.Header.ColumnTypes[i];
                    var svalue = qres.Rows.Count > 0 ? qres.Rows[0].Values[i] : null; 
                    if (columnName == RESULTCOLUMNNAME_MESSAGE)
                    {
                        ret.Message = svalue;
                    }
                    else if (columnName == RESULTCOLUMNNAME_MESSAGE_TYPE)
                    {
                        // Message types are matched exactly, and a null type leaves the result as
                        // Success.
                        if (svalue == MESSAGETYPE_WARNING)
                            ret.ResultType = CustomizationEventResultType.SuccessWithWarningText;
                        else if (svalue == MESSAGETPYE_INFORMATION)
                            ret.ResultType = CustomizationEventResultType.SuccessWithInformationText;
                        else if (svalue == MESSAGETPYE_MESSAGE)
                            ret.ResultType = CustomizationEventResultType.SuccessWithInformationMessageBox;
                        else if (svalue == MESSAGETPYE_YESNOMESSAGE)
                            ret.ResultType = CustomizationEventResultType.YesNoMessageBox;
                        else if (svalue == MESSAGETPYE_ERRORMESSAGE)
                            ret.ResultType = CustomizationEventResultType.ErrorWithMessageBox;
                        else if (svalue == MESSAGETPYE_WARNINGMESSAGE)
                            ret.ResultType = CustomizationEventResultType.SuccessWithWarningMessageBox;
                        else if (svalue != null) // MESSAGETYPE_ERROR
							ret.ResultType = CustomizationEventResultType.Error;

                    }
                    else if (columnName == RESULTCOLUMNNAME_CLICK)
                    {
                        clickData = svalue;
                    }
					else if (ResultHandlePrintColumn(columnName, svalue, columnType, ref printData))
					{
                    }
                    else if (columnName.Contains(COLNAME_DATAREPEATERSEPARATOR))
                    {
                    	// Repeater columns take every row, giving one list of values per column; with
                    	// no rows the list is empty.
                    	string repName = columnName.Substring(0, columnName.IndexOf(COLNAME_DATAREPEATERSEPARATOR));
                    	// The inner key keeps the full column name, including the repeater prefix,
                    	// such as Lines.Qty.
                    	string repCol = columnName;
                    	if (!dataRepeaterCols.ContainsKey(repName))
                    		dataRepeaterCols[repName] = new Dictionary<string, List<object>>();
                    	if (!dataRepeaterCols[repName].ContainsKey(repCol))
                    		dataRepeaterCols[repName][repCol] = new List<object>();
                    	for (int row = 0; row < qres.Rows.Count; row++)
						{
							var rowValue = qres.Rows[row].Values[i];
							// Null cells stay null. Other cells are converted from their string
							// form according to the column type.
							object o = rowValue == null ? null : UserQueryNamedParameterUtil.DeserializeObjValue(columnType, rowValue);
							
							dataRepeaterCols[repName][repCol].Add(o);
						}
                    }
                    else
                    {
                    	// Other columns set the screen field of the same name on the target
                    	// screen; with no target screen the value is dropped.
                    	object o = svalue == null ? null : UserQueryNamedParameterUtil.DeserializeObjValue(columnType, svalue);
                    	if (targetScreenServices != null)
                    	{
							targetScreenServices.Customization_SetFieldValue(columnName, o);
							// The value is also stored in ProtectedFields. GetCustomizationRequest
							// adds those values to later requests when no other source supplies
							// the name.
							if (alEvents.ProtectedFields.ContainsKey(columnName))
								alEvents.ProtectedFields[columnName] = o;
						}
                    }
                    // i tracks the column position, so names, types and row values stay aligned.
                    i++;
                }

				if (dataRepeaterCols.Count > 0)
				{
					// Each repeater receives its whole column dictionary as a single field value.
					foreach (string repName in dataRepeaterCols.Keys)
					{
						if (targetScreenServices != null)
							targetScreenServices.Customization_SetFieldValue(repName, dataRepeaterCols[repName]);
					}
				}
				
                // A message with no explicit type is treated as an error.
                if (!string.IsNullOrEmpty(ret.Message) && ret.ResultType == CustomizationEventResultType.Success)
                    ret.ResultType = CustomizationEventResultType.Error;

                // print?
		    	if (!string.IsNullOrEmpty(printData.LayoutName) && myServiceFunctions is ICustomServicePrinting)
		    		((ICustomServicePrinting)myServiceFunctions).UserPrinting(printData);

                // click?
                if (!string.IsNullOrEmpty(clickData))
                {
                    // Click IDs separated by ## or spaces are clicked in order on the originating
                    // screen, not the target screen. For example, "Save##Close" clicks Save, then
                    // Close.
                    string[] clicks = clickData.Replace(LISTSEPARATOR, " ").Split(' ');
                    foreach (string click in clicks)
                    {
                        screenServices.Customization_Click(click);
                    }
                }


                return ret;
            }
            catch (Exception e)
            {

                return new CustomizationEventResult { Message = e.Message, ResultType = CustomizationEventResultType.Error };
            }
        }

        ///
        /// Handle UserQuery Results with Internal DataRepeater events
        ///
        public List<string> HandleDataRepeaterInternalCustomizationEvent(PageCustomizationInfo pinfo,
				string eventName,
				IMScreenCustomizationServices screenServices,
				IMScreenCustomizationEvents alEvents)
        {
			// Uses the same gate as HandleCustomizationEvent: an unlisted event gives null.
			string userQueryName = pinfo.EventUserQueryName(eventName);
            if (!pinfo.Events.Contains(userQueryName))
            {
                return null; // nothing to see here
            }

			// Get request
			UserQueryResults qres = ExecuteCustomizationUserQuery(pinfo, screenServices, screenServices, alEvents, userQueryName);

			// Only the first column of each row is returned. There is no exception handling here,
			// so errors reach the caller.
			List<string> ret = new List<string>();
			foreach (UQResultRow row in qres.Rows)
			{
				ret.Add(row.Values[0]);
			}
			return ret;
		}


		private UserQueryResults ExecuteCustomizationUserQuery(PageCustomizationInfo pinfo,
				IMScreenCustomizationServices screenServices,
				IMScreenCustomizationServices targetScreenServices,
				IMScreenCustomizationEvents alEvents,
				string userQueryName)
		{
 			// Builds the request, then sends it through the service functions and returns the raw
 			// results.
 			UserQueryRequest uparams = GetCustomizationRequest(pinfo, screenServices, targetScreenServices, alEvents, userQueryName);
			return myServiceFunctions.ExecuteUserQuery(uparams);
		}

		///
		/// Create a request object for custom query
		///
		public UserQueryRequest GetCustomizationRequest(PageCustomizationInfo pinfo,
				IMScreenCustomizationServices screenServices,
				IMScreenCustomizationServices targetScreenServices,
				IMScreenCustomizationEvents alEvents,
				string userQueryName)
		{
			UserQueryRequest uparams = new UserQueryRequest();
			uparams.UserQueryID = userQueryName;
            uparams.NamedParameters = new List<UserQueryNamedParameter>();

            // Screen field values come first. When the target is a different screen, its values
            // overwrite any with the same name.
            Dictionary<string, object> objValues = screenServices.Customization_GetFieldValues();
            if (targetScreenServices != null && screenServices != targetScreenServices)
            {
            	Dictionary<string, object> targetValues = targetScreenServices.Customization_GetFieldValues();
            	foreach (string k in targetValues.Keys)
            		objValues[k] = targetValues[k];
            }
            // Every screen field becomes a parameter, so these names take precedence over all
            // later sources.
            foreach (string k in objValues.Keys)
                uparams.NamedParameters.Add(UserQueryNamedParameterUtil.Serialize(k, objValues[k]));
            // The dictionary is replaced by the page's application-logic values. Protected fields,
            // then external screen fields, fill in only the names it lacks.
            objValues = alEvents.Customization_GetALObjectValues(pinfo.PageID);
            foreach (var v in alEvents.ProtectedFields)
				if (!objValues.ContainsKey(v.Key)) objValues.Add(v.Key, v.Value);
			foreach (var v in screenServices.ExternalScreenFields)
				if (!objValues.ContainsKey(v.Key)) objValues.Add(v.Key, v.Value);
            foreach (string key in objValues.Keys)
            {
                // Names already sent from screen fields are skipped, so each parameter name is
                // sent once.
                if (uparams.NamedParameters.Where(w=>w.Name==key).Count() == 0)
                    uparams.NamedParameters.Add(UserQueryNamedParameterUtil.Serialize(key, objValues[key]));
            }
		
			return uparams;
		}

    }
}
