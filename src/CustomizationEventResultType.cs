/*
 * Ways an event result is shown: plain, as text, or in message boxes.
 */
namespace AppLogicBaseCustomization
{
	public enum CustomizationEventResultType
	{
		Success,
		Error,
		SuccessWithWarningText,
		SuccessWithInformationText,
		SuccessWithInformationMessageBox,
		SuccessWithWarningMessageBox,
		ErrorWithMessageBox,
		YesNoMessageBox
	}
}
