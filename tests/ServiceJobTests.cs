/*
 * Runs CustomizationManager end to end over the SQLite service, with a fresh in-memory database
 * that the constructor seeds and Dispose closes for each test. The user queries are named
 * P1_page_event. Columns ending in $ control the result (message, printing, clicks), a dotted
 * column name fills a data repeater, and the remaining columns become fields. myScreen supplies
 * values and logs its sets, prints and clicks into myOutput, so one test can compare the whole
 * log. myTarget receives results into a writer of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppLogicBaseCustomization.Example;
using AppLogicBaseCustomization.Stubs;
using BxServiceCommon.Data;
using Microsoft.Data.Sqlite;
using Xunit;

namespace AppLogicBaseCustomization.Tests
{
    /// <summary>
    /// The service-backed jobs, through CustomizationManager, the stubs/ service over an in-memory
    /// database and the example's screen and app logic.
    /// </summary>
    public class ServiceJobTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own database.
        /// </summary>
        private SqliteConnection myConnection = new SqliteConnection("Data Source=:memory:");
        private StringWriter myOutput = new StringWriter();
        private CustomizationManager myManager;
        private PageCustomizationInfo myInfo;
        private OrderScreen myScreen;
        private OrderScreen myTarget;
        private OrderAppLogic myAppLogic;

        public ServiceJobTests()
        {
            myConnection.Open();
            // Orders has two ScreenFields rows and Stock one. The sorting methods for Lines are
            // inserted with Index 2 before Index 1, and only P1_Stock_Count belongs to another
            // page.
            Execute(@"CREATE TABLE UserQueries (Name TEXT, Sql TEXT);
                CREATE TABLE ScreenFields (Screen TEXT);
                CREATE TABLE CustomSortingMethods (Screen TEXT, DataRepeater TEXT, ""Index"" INTEGER);
                INSERT INTO ScreenFields VALUES ('Orders'), ('Orders'), ('Stock');
                INSERT INTO CustomSortingMethods VALUES ('Orders', 'Lines', 2), ('Orders', 'Tasks', 5), ('Orders', 'Lines', 1), ('Stock', 'Lines', 0);
                INSERT INTO UserQueries VALUES ('P1_Stock_Count', 'SELECT 1'), ('P1_Orders_Bad', 'SELECT x FROM Missing'),
                    ('P1_Orders_Message', 'SELECT @Text AS ""Message$"", @Type AS ""MessageType$""'),
                    ('P1_Orders_Untyped', 'SELECT ''Stop'' AS ""Message$""'),
                    ('P1_Orders_Empty', 'SELECT ''A'' AS ""Lines.Code"", ''x'' AS ""Message$"", ''E'' AS ""MessageType$"" WHERE 0'),
                    ('P1_Orders_Keys', 'SELECT Code, Qty FROM (SELECT ''B'' AS Code, 1 AS Qty UNION ALL SELECT ''A'', 2) WHERE Qty <= @Qty'),
                    ('P1_Orders_Save', 'SELECT Code AS ItemCode, Qty * @Qty AS Total, Price AS Price, Code AS ""Lines.Code"", Qty AS ""Lines.Qty"",
                        ''Slip'' AS ""PrintLayout$"", ''x'' AS ""PrintCopies$"", ''Desk'' AS ""PrintPrinter$"", @Customer AS Print_Customer, ''Ok##Close'' AS ""Click$""
                        FROM (SELECT ''A'' AS Code, 2 AS Qty, 1.5 AS Price UNION ALL SELECT ''B'', 3, NULL)');");
            myManager = new CustomizationManager(new SqliteCustomService(myConnection, "P1", myOutput), "Test", false);
            myManager.Load();
            myInfo = myManager.GetCustomizationForPage("Orders");
            myScreen = new OrderScreen("Orders", myOutput);
            // The target's sets go to their own writer, so the log compared in the Save test shows
            // only the source screen's set.
            myTarget = new OrderScreen("Target", new StringWriter());
            myAppLogic = new OrderAppLogic(myManager, myInfo, myScreen);
            // Without this, UpdateProtectedFields on myScreen would have no app logic to read.
            myScreen.SetupCustomization(myInfo, myAppLogic);
        }

        public void Dispose()
        {
            myConnection.Dispose();
        }

        private void Execute(string sql)
        {
            using (SqliteCommand command = myConnection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void PageInfoHoldsThePagesFieldsEventsAndSortingMethods()
        {
            // Only the two Orders rows count; the Stock row is left out.
            Assert.Equal(2, myInfo.CustomFields.Count);
            // Every P1_Orders_ query counts as an event, whether or not its SQL works, in
            // insertion order, and P1_Stock_Count is excluded.
            Assert.Equal(new[] { "P1_Orders_Bad", "P1_Orders_Message", "P1_Orders_Untyped", "P1_Orders_Empty", "P1_Orders_Keys", "P1_Orders_Save" }, myInfo.Events);
            Assert.Equal(new[] { "Lines", "Tasks" }, myInfo.CustomSortingMethods.Keys);
            // Methods are grouped by repeater and sorted by Index, so the Lines entries inserted
            // as 2 then 1 come back as 1 then 2.
            Assert.Equal(new[] { 1, 2 }, myInfo.CustomSortingMethods["Lines"].Select(m => m.Index));

            Execute("INSERT INTO UserQueries VALUES ('P1_Orders_New', 'SELECT 1')");
            // A manager built with false keeps what Load read, so a query added later is not seen.
            Assert.DoesNotContain("P1_Orders_New", myManager.GetCustomizationForPage("Orders").Events);
            // With true, every GetCustomizationForPage reads the service again, even without Load,
            // as the second insert shows.
            CustomizationManager debug = new CustomizationManager(new SqliteCustomService(myConnection, "P1", myOutput), "Test", true);
            Assert.Contains("P1_Orders_New", debug.GetCustomizationForPage("Orders").Events);
            Execute("INSERT INTO UserQueries VALUES ('P1_Orders_Newer', 'SELECT 1')");
            Assert.Contains("P1_Orders_Newer", debug.GetCustomizationForPage("Orders").Events);
        }

        [Fact]
        public void EventResultIsAppliedToFieldsRepeaterPrintingAndClicks()
        {
            // The first row gives the fields: ItemCode A, Total = 2 * @Qty = 2 * 10 = 20 as a
            // SQLite integer (a long), and Price 1.5 as a double. Row B's null Price is not used.
            myScreen.Customization_SetFieldValue("Qty", 10);
            myAppLogic.ProtectedFields["Total"] = 0m;
            CustomizationEventResult result = myManager.HandleCustomizationEvent(myInfo, "Save", myScreen, myAppLogic, myTarget);

            Assert.Equal(CustomizationEventResultType.Success, result.ResultType);
            Assert.Null(result.Message);
            Dictionary<string, object> fields = myTarget.Customization_GetFieldValues();
            // Print, click and message columns are not set as fields, and the two Lines columns
            // become a single Lines repeater value.
            Assert.Equal(new[] { "ItemCode", "Total", "Price", "Lines" }, fields.Keys);
            Assert.Equal("A", fields["ItemCode"]);
            Assert.Equal(20L, fields["Total"]);
            Assert.Equal(1.5, fields["Price"]);
            Assert.Equal(20L, myAppLogic.ProtectedFields["Total"]);
            var lines = (Dictionary<string, List<object>>)fields["Lines"];
            // Repeater columns take the values of every row, in row order.
            Assert.Equal(new object[] { "A", "B" }, lines["Lines.Code"]);
            Assert.Equal(new object[] { 2L, 3L }, lines["Lines.Qty"]);

            // WHERE 0 gives no rows, so the MessageType$ of E in the query is never read and the
            // result is Success. Lines is replaced by columns with no values.
            result = myManager.HandleCustomizationEvent(myInfo, "Empty", myScreen, myAppLogic, myTarget);
            Assert.Equal(CustomizationEventResultType.Success, result.ResultType);
            Assert.Empty(((Dictionary<string, List<object>>)myTarget.Customization_GetFieldValue("Lines"))["Lines.Code"]);
            // The expected log shows 1 copy, the request's default, because PrintCopies$ is x.
            // Print_Customer is printed as Customer, and Click$ Ok##Close gives two clicks. \r is
            // removed so the comparison holds with Windows line ends.
            Assert.Equal("set Qty = 10 (Int32)\nprint Slip on Desk, 1 copies\n  Customer = ACME\nclick Ok\nclick Close\n", myOutput.ToString().Replace("\r", ""));
        }

        [Fact]
        public void MessageTypesMapToResultTypes()
        {
            // Each MessageType$ code is passed as @Type and the query echoes it back, so one query
            // covers every mapping.
            var expected = new Dictionary<string, CustomizationEventResultType>
            {
                { "E", CustomizationEventResultType.Error },
                { "W", CustomizationEventResultType.SuccessWithWarningText },
                { "I", CustomizationEventResultType.SuccessWithInformationText },
                { "IM", CustomizationEventResultType.SuccessWithInformationMessageBox },
                { "YM", CustomizationEventResultType.YesNoMessageBox },
                { "EM", CustomizationEventResultType.ErrorWithMessageBox },
                { "WM", CustomizationEventResultType.SuccessWithWarningMessageBox }
            };
            myScreen.Customization_SetFieldValue("Text", "Careful");
            foreach (var type in expected)
            {
                myScreen.Customization_SetFieldValue("Type", type.Key);
                CustomizationEventResult result = myManager.HandleCustomizationEvent(myInfo, "Message", myScreen, myAppLogic, myScreen);
                Assert.Equal(type.Value, result.ResultType);
                Assert.Equal("Careful", result.Message);
            }
            // Message$ with no MessageType$ column is expected to give Error.
            Assert.Equal(CustomizationEventResultType.Error, myManager.HandleCustomizationEvent(myInfo, "Untyped", myScreen, myAppLogic, myScreen).ResultType);
        }

        [Fact]
        public void UnlistedEventGivesNullAndFailingQueryAnError()
        {
            // Count is a query of page Stock only, so it is no Orders event, and the manager gives
            // null instead of an error.
            Assert.Null(myManager.HandleCustomizationEvent(myInfo, "Count", myScreen, myAppLogic, myScreen));
            CustomizationEventResult result = myManager.HandleCustomizationEvent(myInfo, "Bad", myScreen, myAppLogic, myScreen);
            Assert.Equal(CustomizationEventResultType.Error, result.ResultType);
            // The exception text of the failing SQL is expected to come back as the message.
            Assert.Contains("no such table: Missing", result.Message);
        }

        [Fact]
        public void DataRepeaterInternalEventGivesFirstColumnOfEveryRow()
        {
            myScreen.Customization_SetFieldValue("Qty", 5);
            // With @Qty 5 both rows pass, and the first column of each row is returned in row
            // order: B, then A.
            Assert.Equal(new[] { "B", "A" }, myAppLogic.Customization_InternalDataRepeaterEvent("Orders", "Keys"));
            Assert.Null(myAppLogic.Customization_InternalDataRepeaterEvent("Orders", "Count"));
        }

        [Fact]
        public void RequestTakesEachNameFromTheFirstSourceThatHasIt()
        {
            myScreen.Customization_SetFieldValue("Qty", 2);
            myScreen.Customization_SetFieldValue("Customer", "Screen");
            myTarget.Customization_SetFieldValue("Qty", 3.5m);
            myAppLogic.ProtectedFields = new Dictionary<string, object> { { "Warehouse", "P" }, { "Due", new DateTime(2026, 12, 24) } };
            myScreen.ExternalScreenFields = new Dictionary<string, object> { { "Due", "x" }, { "Note", null } };

            // The expected names are listed in order of first appearance, with each value from the
            // first source that has it. The order of sources is target screen, source screen,
            // exposed properties, protected fields, then external fields. So Qty is 3.5m from the
            // target, Customer comes from the screen over ACME, North beats the protected P, and
            // the protected date beats x.
            UserQueryRequest request = myManager.GetCustomizationRequest(myInfo, myScreen, myTarget, myAppLogic, "P1_Orders_Save");

            Assert.Equal("P1_Orders_Save", request.UserQueryID);
            // A DateTime of unspecified kind is written without a zone suffix. Note's null gives
            // an empty type and value.
            Assert.Equal(new[] { "Qty|System.Decimal|3.5", "Customer|System.String|Screen", "Warehouse|System.String|North",
                "Due|System.DateTime|2026-12-24T00:00:00.0000000", "Note||" },
                request.NamedParameters.Select(p => p.Name + "|" + p.Type + "|" + p.Value));
        }
    }
}
