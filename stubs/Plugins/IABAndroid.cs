// Stand-in for IABAndroid / IABAndroidManager (Prime31 Google Play billing plug-in, a billing
// service that is not rebuilt): billing answers unsupported and every purchase fails. Only a
// test's own call to SetBillingForTest(true) makes it supported and paying.
using System;

public static class IABAndroidManager
{
	public static event Action<bool> billingSupportedEvent;
	public static event Action<string, string> purchaseSucceededEvent;
	public static event Action<string, string> purchaseCancelledEvent;
	public static event Action<string, string> purchaseFailedEvent;

	internal static void OnBillingSupported(bool isSupported)
	{
		if (billingSupportedEvent != null) billingSupportedEvent(isSupported);
	}

	internal static void OnPurchaseResult(bool succeeded, string productId)
	{
		Action<string, string> handler = succeeded ? purchaseSucceededEvent : purchaseFailedEvent;
		if (handler != null) handler(productId, string.Empty);
	}
}

public static class IABAndroid
{
	static bool billingForTest;

	public static void SetBillingForTest(bool paying)
	{
		billingForTest = paying;
	}

	public static void init(string publicKey)
	{
		IABAndroidManager.OnBillingSupported(billingForTest);
	}

	public static void purchaseProduct(string productId)
	{
		IABAndroidManager.OnPurchaseResult(billingForTest, productId);
	}
}
