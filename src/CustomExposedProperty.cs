using System;

namespace AppLogicBaseCustomization
{
	/// <summary>
	/// Lets you define an attribute to come up in the application logic customization
	/// </summary>
	[AttributeUsage (System.AttributeTargets.Property)]  
	public class CustomExposedProperty : System.Attribute
	{
		/// <summary>
		/// Screen ID that matches every screen; the single-argument constructor uses it so a
		/// property is exposed everywhere.
		/// </summary>
		public const string SCREENID_ALL = "*";

		public CustomExposedProperty (string propertyID, params string[] screenIDs)
		{
			ScreenIDs = screenIDs;
            PropertyID = propertyID;
		}

		/// <summary>
		/// Without explicit screen IDs the property is exposed on all screens.
		/// </summary>
		public CustomExposedProperty (string propertyID) : this(propertyID, new string[]{SCREENID_ALL})
		{
		}

		public string PropertyID { get; private set; }
		public string[] ScreenIDs { get; private set; }

		public override string ToString ()
		{
			return base.ToString ();
		}
	}
}
