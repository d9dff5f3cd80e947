/*
 * Declares the service calls customization needs: running user queries, fetching customization
 * data and, where also implemented, printing.
 */
using BxServiceCommon.Data;

namespace AppLogicBaseCustomization
{
	public interface ICustomServiceFunctions 		
	{
        UserQueryResults ExecuteUserQuery(UserQueryRequest uqparams);
        CustomizationData GetCustomizationDataFromServer();
	}

	/// <summary>
    /// Interface for printing methods
    /// </summary>
    public interface ICustomServicePrinting 
	{
        UserPrintingResults UserPrinting(UserPrintingRequest printData);
    }
}
