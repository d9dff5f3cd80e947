using System.Collections.Generic;

namespace BxServiceCommon.Data
{
    /// <summary>
    /// A call of the service's user query UserQueryID with named parameters.
    /// </summary>
    public class UserQueryRequest
    {
        public string UserQueryID { get; set; }
        public List<UserQueryNamedParameter> NamedParameters { get; set; }
    }

    /// <summary>
    /// A value with its type, both as text; see UserQueryNamedParameterUtil.
    /// </summary>
    public class UserQueryNamedParameter
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A user query's result: column names and types in the header, values as text in the rows.
    /// </summary>
    public class UserQueryResults
    {
        public UQResultHeader Header { get; set; }
        public List<UQResultRow> Rows { get; set; }
    }

    public class UQResultHeader
    {
        public List<string> ColumnNames { get; set; }
        public List<string> ColumnTypes { get; set; }
    }

    public class UQResultRow
    {
        public List<string> Values { get; set; }
    }
}
