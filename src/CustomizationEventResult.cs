/*
 * Outcome of a customization event: message text and how it is shown.
 */
namespace AppLogicBaseCustomization
{
	public class CustomizationEventResult
	{
		public string Message { get; set; }
		public CustomizationEventResultType ResultType { get; set; }
	}
}
