/*
 * Holds one device entry's settings: type, enabled flag, comment, and vid, pid and number strings.
 */
namespace UBSharedLibrary {
	public class BWParameters {
		public string deviceType;
    public bool enable=false;
    public string comment=string.Empty;
    public string vid = string.Empty;
    public string pid = string.Empty;
    public string number = string.Empty;
	}
}
