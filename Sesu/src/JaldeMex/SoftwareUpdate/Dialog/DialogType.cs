/*
 * Lists the disk-space check outcomes: passed, error or warning.
 */
namespace JaldeMex.SoftwareUpdate.Dialog {
	public enum DialogType {
		Passed = 0x00,
		Error,
		Warning
	}
}
