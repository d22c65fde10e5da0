/*
 * Requested dialog outcome; DoNothing (0) is the default and leaves the dialog open.
 */
namespace OscilloscopeBase.Model
{
	public enum EnumDialogResult
	{
		DoNothing,
		DialogResultFalse,
		DialogResultTrue,
	}
}
