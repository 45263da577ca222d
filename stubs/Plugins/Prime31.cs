// Stand-ins for the device plug-ins (Google billing, device dialogs, Chartboost ads, Facebook
// sign-in and posts): plain replacements, not rebuilt. Each prints what the device would show;
// dialogs wait for the host's answer, and every event reaches the game on a later frame, as from
// the device.
// Billing answers unpaid: only a test's own call to GoogleIAB.PayNextPurchase makes it pay.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>The device's dialogs, oldest first, each waiting for the host's answer or cancel.</summary>
public static class DeviceDialog {
	class Pending {
		public string[] options;
		public Action<string> answer;
		public Action cancel;
	}

	static List<Pending> pending = new List<Pending>();

	public static bool Waiting { get { return pending.Count > 0; } }

	/// <summary>Prints the dialog; options, where given, are the only answers it takes.</summary>
	public static void Show(string text, string[] options, Action<string> answer, Action cancel) {
		Engine.Print("[Device] " + text + (options == null ? "" : " [" + string.Join("] [", options) + "]"));
		pending.Add(new Pending { options = options, answer = answer, cancel = cancel });
	}

	/// <summary>Host: answers the oldest dialog; false when none waits or the answer is not one of its options.</summary>
	public static bool Answer(string text) {
		if (pending.Count == 0) return false;
		Pending p = pending[0];
		if (p.options != null && !p.options.Contains(text)) return false;
		pending.RemoveAt(0);
		Engine.Later(() => p.answer(text));
		return true;
	}

	/// <summary>Host: closes the oldest dialog without an answer.</summary>
	public static bool Cancel() {
		if (pending.Count == 0) return false;
		Pending p = pending[0];
		pending.RemoveAt(0);
		if (p.cancel != null) Engine.Later(p.cancel);
		return true;
	}

	internal static void Clear() { pending.Clear(); }
}

public class GooglePurchase {
	public string productId;
	public string orderId;
	public override string ToString() { return "<GooglePurchase> productId: " + productId + ", orderId: " + orderId; }
}

public class GoogleSkuInfo {
	public string productId;
}

public static class GoogleIABManager {
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	internal static void InventoryQueried(List<GooglePurchase> p, List<GoogleSkuInfo> s) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(p, s); }
	internal static void Purchased(GooglePurchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
	internal static void PurchaseFailed(string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(error); }
	internal static void Consumed(GooglePurchase p) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }
	internal static void ConsumeFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
}

public static class GoogleIAB {
	static List<GooglePurchase> owned = new List<GooglePurchase>();
	static bool payNext;
	static int orders;

	/// <summary>
	/// The public key is ignored and billing is always reported as supported on the next frame,
	/// where the real plug-in uses the key to check purchase signatures and can report that billing
	/// is not supported.
	/// </summary>
	public static void init(string publicKey) { Engine.Later(GoogleIABManager.BillingSupported); }

	/// <summary>Answers with what is owned and not consumed: nothing, unless a test paid.</summary>
	public static void queryInventory(string[] skus) {
		List<GooglePurchase> purchases = owned.Where(p => skus.Contains(p.productId)).ToList();
		// Each sku comes back with only its product id filled in, where the real query also gives
		// the price, title and description from the store.
		List<GoogleSkuInfo> infos = skus.Select(s => new GoogleSkuInfo { productId = s }).ToList();
		Engine.Later(() => GoogleIABManager.InventoryQueried(purchases, infos));
	}

	public static void purchaseProduct(string sku) {
		if (!payNext) {
			Engine.Print("[Billing] " + sku + ": not paid");
			Engine.Later(() => GoogleIABManager.PurchaseFailed("User canceled. (response: -1005)"));
			return;
		}
		payNext = false;
		GooglePurchase purchase = new GooglePurchase { productId = sku, orderId = "order." + (++orders) };
		owned.Add(purchase);
		Engine.Print("[Billing] " + sku + ": paid");
		Engine.Later(() => GoogleIABManager.Purchased(purchase));
	}

	public static void consumeProduct(string sku) {
		GooglePurchase purchase = owned.FirstOrDefault(p => p.productId == sku);
		if (purchase == null) {
			Engine.Later(() => GoogleIABManager.ConsumeFailed("Item not owned: " + sku));
			return;
		}
		owned.Remove(purchase);
		Engine.Later(() => GoogleIABManager.Consumed(purchase));
	}

	/// <summary>For tests only: the next purchase is paid.</summary>
	public static void PayNextPurchase() { payNext = true; }

	internal static void Clear() {
		owned.Clear();
		payNext = false;
	}
}

public static class EtceteraAndroidManager {
	public static event Action<string> alertButtonClickedEvent;
	public static event Action<string> promptFinishedWithTextEvent;
	public static event Action promptCancelledEvent;

	internal static void ButtonClicked(string button) { if (alertButtonClickedEvent != null) alertButtonClickedEvent(button); }
	internal static void PromptFinished(string text) { if (promptFinishedWithTextEvent != null) promptFinishedWithTextEvent(text); }
	internal static void PromptCancelled() { if (promptCancelledEvent != null) promptCancelledEvent(); }
}

public static class EtceteraAndroid {
	public static void showAlert(string title, string message, string positiveButton) {
		DeviceDialog.Show("Alert: " + title + ": " + message, new[] { positiveButton }, EtceteraAndroidManager.ButtonClicked, null);
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton) {
		DeviceDialog.Show("Alert: " + title + ": " + message, new[] { positiveButton, negativeButton }, EtceteraAndroidManager.ButtonClicked, null);
	}

	public static void showAlertPrompt(string title, string message, string promptHintText, string promptText, string positiveButton, string negativeButton) {
		// The prompt text and both button labels are dropped and any answer is taken as the
		// entered text, where the real prompt starts its field with promptText and shows the two
		// buttons.
		DeviceDialog.Show("Prompt: " + title + ": " + message + " (" + promptHintText + ")", null, EtceteraAndroidManager.PromptFinished, EtceteraAndroidManager.PromptCancelled);
	}

	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore) {
		// The three timing arguments are ignored and the review dialog shows at once, where the
		// real call waits for the given launches and hours; whichever button is answered, nothing
		// is raised.
		DeviceDialog.Show("Review: " + title + ": " + message, new[] { "Rate it now", "Remind me later", "No, thanks" }, b => { }, null);
	}

	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML) {
		// Only prints the mail, where the device opens a mail composer for the user to edit and
		// send.
		Engine.Print("[Device] Email to " + (toAddress ?? "") + ": " + subject + ": " + text);
	}
}

public static class ChartboostAndroidManager {
	public static event Action<string> didFinishInterstitialEvent;

	internal static void Finished(string reason) { if (didFinishInterstitialEvent != null) didFinishInterstitialEvent(reason); }
}

public static class ChartboostAndroid {
	static HashSet<string> cached = new HashSet<string>();
	static bool started;

	/// <summary>
	/// The app id, signature and test flag are ignored, where the real plug-in sends them to
	/// Chartboost to start its session.
	/// </summary>
	public static void init(string appId, string appSignature, bool shouldRequestInterstitialsInTestMode) { started = true; }

	/// <summary>
	/// A location counts as cached at once, with no download, but only after init, where the real
	/// plug-in fetches an ad from the network first.
	/// </summary>
	public static void cacheInterstitial(string location) { if (started) cached.Add(location); }

	public static bool hasCachedInterstitial(string location) { return cached.Contains(location); }

	/// <summary>The ad stays on screen until the host dismisses it.</summary>
	public static void showInterstitial(string location) {
		if (!cached.Remove(location)) return;
		DeviceDialog.Show("Ad: interstitial " + location, null, a => ChartboostAndroidManager.Finished("dismiss"), () => ChartboostAndroidManager.Finished("dismiss"));
	}

	internal static void Clear() {
		cached.Clear();
		started = false;
	}
}

namespace Prime31 {

	public class P31Error {
		public string message;
		public P31Error(string message) { this.message = message; }
		public override string ToString() { return message; }
	}

	public class FacebookMeResult {
		public string name;
		public string first_name;
		public string last_name;
		public override string ToString() { return "FacebookMeResult: " + name; }
	}

	public static class FacebookManager {
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<string> dialogCompletedWithUrlEvent;
		public static event Action<P31Error> dialogFailedEvent;
		public static event Action<bool> facebookComposerCompletedEvent;

		internal static void SessionOpened() { if (sessionOpenedEvent != null) sessionOpenedEvent(); }
		internal static void LoginFailed(P31Error e) { if (loginFailedEvent != null) loginFailedEvent(e); }
		internal static void DialogCompleted(string url) { if (dialogCompletedWithUrlEvent != null) dialogCompletedWithUrlEvent(url); }
		internal static void DialogFailed(P31Error e) { if (dialogFailedEvent != null) dialogFailedEvent(e); }
		internal static void ComposerCompleted(bool success) { if (facebookComposerCompletedEvent != null) facebookComposerCompletedEvent(success); }
	}

	public static class FacebookAndroid {
		internal static string account;
		static int posts;

		public static void init(bool printDebug) { }

		public static bool isSessionValid() { return account != null; }

		/// <summary>The host answers with the account's name, or cancels to refuse.</summary>
		public static void loginWithReadPermissions(string[] permissions) {
			// The requested permissions are ignored and whatever the host answers becomes the
			// account name, where the real login asks the user to grant those permissions.
			DeviceDialog.Show("Facebook: log in", null,
				name => { account = name; FacebookManager.SessionOpened(); },
				() => FacebookManager.LoginFailed(new P31Error("User cancelled the login")));
		}

		public static void logout() { account = null; }

		public static void showDialog(string dialogType, Dictionary<string, string> parameters) {
			string post = string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
			DeviceDialog.Show("Facebook " + dialogType + ": " + post, null,
				a => FacebookManager.DialogCompleted("fbconnect://success?post_id=" + (++posts)),
				() => FacebookManager.DialogFailed(new P31Error("The dialog was cancelled")));
		}

		/// <summary>The post dialog with an image: the host answers to post it, or cancels.</summary>
		public static void showPostMessageDialogWithImage(string message, string pathToImage, string link) {
			DeviceDialog.Show("Facebook post: " + message + ", image=" + pathToImage + ", link=" + link, null,
				a => FacebookManager.ComposerCompleted(true),
				() => FacebookManager.ComposerCompleted(false));
		}

		internal static void Clear() { account = null; }
	}

	public class Facebook {
		public static Facebook instance = new Facebook();

		/// <summary>The signed-in account's name, split into first and last name.</summary>
		public void getMe(Action<string, FacebookMeResult> completionHandler) {
			// No Graph request is made: the name is the login answer, split at its first space, so
			// a name of three words gives its first word as first name and the other two as last
			// name.
			string name = FacebookAndroid.account;
			Engine.Later(() => {
				if (name == null) {
					completionHandler("Not logged in", null);
					return;
				}
				string[] parts = name.Split(new[] { ' ' }, 2);
				completionHandler(null, new FacebookMeResult { name = name, first_name = parts[0], last_name = parts.Length > 1 ? parts[1] : "" });
			});
		}
	}
}
