using System.Collections.Generic;

namespace BxServiceCommon.Data
{
    /// <summary>
    /// A request to print a layout on the service; Copies is 1 until set.
    /// </summary>
    public class UserPrintingRequest
    {
        public string LayoutName { get; set; }
        public string PrinterName { get; set; }
        public int Copies { get; set; }
        public List<UserQueryNamedParameter> PrintParameters { get; set; }

        public UserPrintingRequest()
        {
            Copies = 1;
            PrintParameters = new List<UserQueryNamedParameter>();
        }
    }

    public class UserPrintingResults
    {
    }
}
