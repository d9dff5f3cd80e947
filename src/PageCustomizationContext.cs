using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq.Expressions;

namespace AppLogicBaseCustomization
{
	 /// <summary>
	 /// Holds the data objects and events a page exposes to custom application logic, keyed by
	 /// name.
	 /// </summary>
	 public class PageCustomizationContext
    {
        /// <summary>
        /// Things to send to custom AL
        /// </summary>
        public Dictionary<string, List<string>> DataObjects { get; set; }

        /// <summary>
        /// Instances of the above data in the DataObjects dictionary
        /// </summary>
        public Dictionary<string, object> DataObjectInstances { get; set; }

        /// <summary>
        /// Things to do at custom AL
        /// </summary>
        public List<string> Events { get; set; }


        public PageCustomizationContext()
        {
            DataObjects = new Dictionary<string, List<string>>();
            DataObjectInstances = new Dictionary<string, object>();
            Events = new List<string>();
        }

        /// <summary>
        /// Enable an eventsname for a page
        ///
        /// The name of the name depends on the custom AL method name and the event name
        /// </summary>
        /// <param name="eventMethod">Method name</param>
        public void AddEvent (string eventMethod)
        {
            Events.Add(eventMethod);
        }

        /// <summary>
        /// Add a data object instance together with the property names of its type
        /// </summary>
        /// <param name="instance">Data object instance</param>
        /// <param name="name">Name of the data object</param>
        /// <param name="t">Type whose properties are exposed</param>
        public void AddDataObject(object instance, string name, Type t)
        {
            // Adding the same name twice throws, because the dictionary Add rejects duplicate
            // keys.
            DataObjects.Add(name, new List<string>());
            DataObjectInstances.Add(name, instance);
            foreach (PropertyInfo pi in t.GetProperties())
            {
                DataObjects[name].Add(pi.Name);
            }
        }


        /// <summary>
        /// Add properties of data types to context which are exposed to custom application logic methods
        /// </summary>
        /// <typeparam name="T">Source object type</typeparam>
        /// <param name="propertyExpression">Property to expose</param>
        public void AddDataObject<T>(Expression<Func<T>> propertyExpression)
        {
            // Written as AddDataObject(() => this.Order), the name becomes "Order".
            string name = GetPropertyName(propertyExpression);
            DataObjects.Add(name, new List<string>());
            MemberExpression me = propertyExpression.Body as MemberExpression;
            if (me != null)
            {
                // The member's value is stored only when the member is read straight off a
                // constant (a captured closure object); otherwise only the property names are recorded.
                if (me.Expression is ConstantExpression)
                {
                    object instance = propertyExpression.Compile()();
                    DataObjectInstances.Add(name, instance);
                }

                // Property names come from the declared member type, not the runtime type of the
                // value.
                Type t = me.Type;
                foreach (PropertyInfo pi in t.GetProperties())
                {
                    DataObjects[name].Add(pi.Name);
                }
            }
        }

        /// <summary>
        /// Get name of a property from an expression 
        /// </summary>
        /// <typeparam name="T">Property type</typeparam>
        /// <param name="exp">Expression that contains property reference</param>
        /// <returns>The name of the property</returns>
        public static string GetPropertyName<T>(Expression<Func<T>> exp)
        {
            MemberExpression me = exp.Body as MemberExpression;

            if (me == null)
            {
                // Handles bodies wrapped in a conversion, such as boxing a value type to object;
                // any other body shape throws.
                UnaryExpression ue = (UnaryExpression)exp.Body;
                me = ue.Operand as MemberExpression;
            }
            return me.Member.Name;
        }

        /// <summary>
        /// Indicate if the page context has an event with name eventName
        /// </summary>
        /// <param name="eventName">Event name</param>
        /// <returns></returns>
        public bool HasEvent(string eventName)
        {
            return Events.Contains(eventName);
        }
    }
}
