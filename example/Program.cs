/*
 * Runs one event of page Orders from the command line over a SQLite database that is filled from
 * service.sql. It builds the manager, page info, screen and app logic in that order, and links the
 * screen back to the app logic. The arguments are an optional word repeater, an event name and
 * FIELD=VALUE pairs, which are set on the screen first. A repeater run prints the keys the
 * internal event gives; otherwise it prints the result and every screen field. An unknown or
 * missing event prints the usage and returns 1.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using AppLogicBaseCustomization.Stubs;
using Microsoft.Data.Sqlite;

namespace AppLogicBaseCustomization.Example
{
    /// <summary>
    /// Runs an event of program P1's page Orders against the stand-in service:
    /// [repeater] EVENT FIELD=VALUE ...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The in-memory database lives only on this open connection, so the same connection is
            // handed to the service.
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            SqliteCommand load = connection.CreateCommand();
            // service.sql must lie beside the program and is run whole as one command.
            load.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "service.sql"));
            load.ExecuteNonQuery();

            CustomizationManager manager = new CustomizationManager(new SqliteCustomService(connection, "P1", Console.Out), "Example", false);
            manager.Load();
            PageCustomizationInfo info = manager.GetCustomizationForPage("Orders");
            OrderScreen screen = new OrderScreen("Orders", Console.Out);
            OrderAppLogic appLogic = new OrderAppLogic(manager, info, screen);
            // UpdateProtectedFields reads the app logic given here, so this must happen before any
            // event runs.
            screen.SetupCustomization(info, appLogic);

            bool repeater = args.Length > 0 && args[0] == "repeater";
            string[] rest = args.Skip(repeater ? 1 : 0).ToArray();
            // Events holds full user query names, so the short name from the arguments is mapped
            // through EventUserQueryName before the lookup.
            if (rest.Length == 0 || !info.Events.Contains(info.EventUserQueryName(rest[0])))
            {
                Console.WriteLine("usage: [repeater] EVENT FIELD=VALUE ...; events: {0}",
                    string.Join(", ", info.Events.Select(e => e.Substring(info.EventUserQueryName("").Length))));
                return 1;
            }
            foreach (string field in rest.Skip(1))
            {
                // Every pair must contain '='. The text before the first '=' is the field name and
                // the rest, further '=' included, is the value, so Qty=10 sets Qty to the int 10.
                int split = field.IndexOf('=');
                screen.Customization_SetFieldValue(field.Substring(0, split), ParseValue(field.Substring(split + 1)));
            }

            if (repeater)
            {
                Console.WriteLine("keys: {0}", string.Join(", ", appLogic.Customization_InternalDataRepeaterEvent(screen.Id, rest[0])));
                return 0;
            }
            appLogic.Customization_Event(screen.Id, rest[0], screen);
            Console.WriteLine("result: {0} {1}", appLogic.LastResult.ResultType, appLogic.LastResult.Message);
            foreach (var field in screen.Customization_GetFieldValues())
                Console.WriteLine("  {0} = {1}", field.Key, OrderScreen.Describe(field.Value));
            return 0;
        }

        /// <summary>
        /// An int or a decimal where the text is one, else the text.
        /// </summary>
        private static object ParseValue(string text)
        {
            int i;
            decimal d;
            // Integer style rejects group separators, so "1,000" falls through to the decimal
            // parse and gives 1000m; "2.5" gives 2.5m, and "3e2" stays text because Number style
            // does not allow exponents.
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                return i;
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                return d;
            return text;
        }
    }
}
