// Stand-in for the OUYA SDK plug-in (OuyaSDK, OuyaInputManager, OuyaGameObject: the console's
// controller and store, a device and a store that can't be had here). The store answers unpaid:
// every purchase fails unless a test's own call to SetPayingForTest(true) makes it pay. The
// controller's buttons and sticks are set by the host as the device would send them.
using System.Collections.Generic;
using UnityEngine;

public static class OuyaSDK
{
	public enum OuyaPlayer { player1, player2, player3, player4 }

	public enum InputAction { None, KeyDown, KeyUp }

	public enum KeyEnum { NONE, BUTTON_O, BUTTON_U, BUTTON_Y, BUTTON_A, BUTTON_LB, BUTTON_RB, BUTTON_DPAD_UP, BUTTON_DPAD_DOWN, BUTTON_DPAD_LEFT, BUTTON_DPAD_RIGHT }

	public class Purchasable
	{
		public string productId;

		public Purchasable(string productId)
		{
			this.productId = productId;
		}
	}

	public class Product
	{
		public string identifier;
	}

	public interface IPurchaseListener
	{
		void OuyaPurchaseOnSuccess(Product product);
		void OuyaPurchaseOnFailure(int errorCode, string errorMessage);
	}

	public interface IGetProductsListener
	{
		void OuyaGetProductsOnSuccess(List<Product> products);
		void OuyaGetProductsOnFailure(int errorCode, string errorMessage);
	}

	static List<IPurchaseListener> purchaseListeners = new List<IPurchaseListener>();
	static List<IGetProductsListener> productsListeners = new List<IGetProductsListener>();
	static bool payingForTest;

	public static void SetPayingForTest(bool paying)
	{
		payingForTest = paying;
	}

	public static void registerPurchaseListener(IPurchaseListener listener)
	{
		purchaseListeners.Add(listener);
	}

	public static void unregisterPurchaseListener(IPurchaseListener listener)
	{
		purchaseListeners.Remove(listener);
	}

	public static void registerGetProductsListener(IGetProductsListener listener)
	{
		productsListeners.Add(listener);
	}

	public static void unregisterGetProductsListener(IGetProductsListener listener)
	{
		productsListeners.Remove(listener);
	}

	/// <summary>
	/// Answers at once with one product per requested id, carrying only the identifier, and never
	/// reports a failure; the OUYA store answers later with its own product data.
	/// </summary>
	public static void requestProductList(List<Purchasable> purchasables)
	{
		List<Product> products = new List<Product>();
		foreach (Purchasable p in purchasables)
		{
			Product product = new Product();
			product.identifier = p.productId;
			products.Add(product);
		}
		foreach (IGetProductsListener listener in productsListeners.ToArray())
			listener.OuyaGetProductsOnSuccess(products);
	}

	/// <summary>
	/// Replies at once: every registered listener gets failure code -1 unless
	/// SetPayingForTest(true) was called, whereas the OUYA store answers after the purchase is
	/// handled on the console.
	/// </summary>
	public static void requestPurchase(Purchasable purchasable)
	{
		foreach (IPurchaseListener listener in purchaseListeners.ToArray())
		{
			if (payingForTest)
			{
				Product product = new Product();
				product.identifier = purchasable.productId;
				listener.OuyaPurchaseOnSuccess(product);
			}
			else
			{
				listener.OuyaPurchaseOnFailure(-1, "the store refused the purchase of " + purchasable.productId);
			}
		}
	}
}

public static class OuyaInputManager
{
	public delegate void ButtonEventHandler(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState);

	static Dictionary<string, float> axes = new Dictionary<string, float>();

	public static class OuyaButtonEvent
	{
		static List<ButtonEventHandler> listeners = new List<ButtonEventHandler>();

		public static void addButtonEventListener(ButtonEventHandler handler)
		{
			listeners.Add(handler);
		}

		public static void removeButtonEventListener(ButtonEventHandler handler)
		{
			listeners.Remove(handler);
		}

		// The controller sends a button change.
		public static void buttonPressEvent(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState)
		{
			foreach (ButtonEventHandler handler in listeners.ToArray()) handler(player, button, buttonState);
		}
	}

	// The controller moves a stick or a trigger ("LX", "LY", "RX", "RY", "LT", "RT").
	public static void SetAxis(string axisName, float value)
	{
		axes[axisName] = value;
	}

	/// <summary>
	/// The player argument is ignored, so all four players read the same axis values, while the
	/// OUYA SDK keeps them per controller.
	/// </summary>
	public static float GetAxis(string axisName, OuyaSDK.OuyaPlayer player)
	{
		float value;
		return axes.TryGetValue(axisName, out value) ? value : 0f;
	}

	public static void initKeyStates()
	{
		axes.Clear();
	}
}

public class OuyaGameObject : MonoBehaviour
{
	public static OuyaGameObject Singleton;
	public string[] Purchasables = new string[0];

	void Awake()
	{
		Singleton = this;
	}
}
