// Stand-in for EtceteraAndroid (Prime31 Android plug-in, a device API that can't be had here):
// there is no native progress dialog to show or hide.
public static class EtceteraAndroid
{
	public static void showProgressDialog(string title, string message)
	{
	}

	public static void hideProgressDialog()
	{
	}
}
