// Stand-in for EtceteraAndroid (Prime31 Android plug-in, a device API that can't be had here):
// the native progress dialog is only remembered as shown or hidden.
public static class EtceteraAndroid
{
	public static bool progressDialogShown;

	public static void showProgressDialog(string title, string message)
	{
		progressDialogShown = true;
	}

	public static void hideProgressDialog()
	{
		progressDialogShown = false;
	}
}
