/*
 * Builds CustomizationData and user query results from the tables of a SQLite connection, binding
 * each named parameter as @Name with dots turned into underscores. Printing only writes the
 * request to a TextWriter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BxServiceCommon.Data;
using Microsoft.Data.Sqlite;

namespace AppLogicBaseCustomization.Stubs
{
    /// <summary>
    /// Stand-in for the application's server, which this project does not have. Everything comes
    /// from a SQLite database (the service's database): tables UserQueries(Name, Sql),
    /// ScreenFields(Screen, ...) and CustomSortingMethods(Screen, DataRepeater, "Index").
    /// A printer is a device, so printing writes the request to a TextWriter.
    /// </summary>
    public class SqliteCustomService : ICustomServiceFunctions, ICustomServicePrinting
    {
        private SqliteConnection myConnection;
        private string myMobileProgramID;
        private TextWriter myPrintOutput;

        public SqliteCustomService(SqliteConnection connection, string mobileProgramID, TextWriter printOutput)
        {
            myConnection = connection;
            myMobileProgramID = mobileProgramID;
            myPrintOutput = printOutput;
        }

        public CustomizationData GetCustomizationDataFromServer()
        {
            CustomizationData ret = new CustomizationData
            {
                MobileProgramID = myMobileProgramID,
                UserQueries = new List<string>(),
                ScreenFields = new List<CustomScreenField>(),
                CustomSortingMethods = new List<CustomSortingMethod>()
            };
            using (SqliteDataReader reader = Command("SELECT Name FROM UserQueries").ExecuteReader())
                while (reader.Read())
                    ret.UserQueries.Add(reader.GetString(0));
            using (SqliteDataReader reader = Command("SELECT Screen FROM ScreenFields").ExecuteReader())
                while (reader.Read())
                    ret.ScreenFields.Add(new CustomScreenField { Screen = reader.GetString(0) });
            using (SqliteDataReader reader = Command("SELECT Screen, DataRepeater, \"Index\" FROM CustomSortingMethods").ExecuteReader())
                while (reader.Read())
                    ret.CustomSortingMethods.Add(new CustomSortingMethod { Screen = reader.GetString(0), DataRepeater = reader.GetString(1), Index = reader.GetInt32(2) });
            return ret;
        }

        /// <summary>
        /// Runs the Sql of the query named UserQueryID with each named parameter bound as @Name (a
        /// dot written as an underscore); an unknown query or failing SQL throws.
        /// </summary>
        public UserQueryResults ExecuteUserQuery(UserQueryRequest uqparams)
        {
            SqliteCommand find = Command("SELECT Sql FROM UserQueries WHERE Name = @name");
            find.Parameters.AddWithValue("@name", uqparams.UserQueryID);
            string sql = find.ExecuteScalar() as string;
            if (sql == null)
                throw new InvalidOperationException("Unknown user query " + uqparams.UserQueryID);

            SqliteCommand command = Command(sql);
            foreach (UserQueryNamedParameter p in uqparams.NamedParameters)
                command.Parameters.AddWithValue("@" + p.Name.Replace(".", "_"), UserQueryNamedParameterUtil.DeserializeObjValue(p.Type, p.Value) ?? DBNull.Value);
            UserQueryResults ret = new UserQueryResults
            {
                Header = new UQResultHeader { ColumnNames = new List<string>(), ColumnTypes = new List<string>() },
                Rows = new List<UQResultRow>()
            };
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    ret.Header.ColumnNames.Add(reader.GetName(i));
                    ret.Header.ColumnTypes.Add(null);
                }
                while (reader.Read())
                {
                    UQResultRow row = new UQResultRow { Values = new List<string>() };
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        UserQueryNamedParameter value = UserQueryNamedParameterUtil.Serialize(reader.GetName(i), reader.IsDBNull(i) ? null : reader.GetValue(i));
                        row.Values.Add(value.Value);
                        // A column's type is that of its first non-null value.
                        if (ret.Header.ColumnTypes[i] == null)
                            ret.Header.ColumnTypes[i] = value.Type;
                    }
                    ret.Rows.Add(row);
                }
            }
            return ret;
        }

        public UserPrintingResults UserPrinting(UserPrintingRequest printData)
        {
            myPrintOutput.WriteLine("print {0} on {1}, {2} copies", printData.LayoutName, printData.PrinterName, printData.Copies);
            foreach (UserQueryNamedParameter p in printData.PrintParameters)
                myPrintOutput.WriteLine("  {0} = {1}", p.Name, p.Value);
            return new UserPrintingResults();
        }

        private SqliteCommand Command(string sql)
        {
            SqliteCommand ret = myConnection.CreateCommand();
            ret.CommandText = sql;
            return ret;
        }
    }
}
