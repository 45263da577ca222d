/*
 * Single entry point for buying. It forwards one purchase at a time to
 * InAppPurchasesManagerAndroid. On success it records the purchase, adds hints, unlocks matching
 * packs, reports metrics and notifies listeners. inActivePurchase is set when a purchase starts
 * and cleared on success or failure, which blocks overlapping requests. lastRestoredTransactions
 * holds the time of the latest restore, so restored items are not reported as pack sales.
 */
using UnityEngine;

public class Purchaser : MonoBehaviour {
	
	private static Purchaser instance;
	public static Purchaser GetInstance(){
		if(instance == null){
			GameObject go = new GameObject("Purchaser");
			// AddComponent runs Awake at once, and Awake assigns instance, so the return below
			// gives the new component.
			go.AddComponent<Purchaser>();
		}
		return instance;
	}
	
	public System.Action<DorberiaProduct> onPurchaseSuceeded;
	public System.Action onPurchaseFailed;
	
	private InAppPurchasesManagerAndroid purchaseManager;
	private bool inActivePurchase;
	private bool showThanksMessage;
	/// <summary>
	/// Starting at -10000 makes the 30-second check in OnPurchaseSuceeded pass from the start of
	/// the session.
	/// </summary>
	public float lastRestoredTransactions = -10000;
	public Purchaser(){
	}
	
	void Awake(){
		if(instance != null) {
			Debug.LogError("Singleton violation");
		}
		instance = this;
		
		purchaseManager = InAppPurchasesManagerAndroid.GetInstance();
		purchaseManager.onPurchaseSuceeded += OnPurchaseSuceeded;
		purchaseManager.onPurchaseFailed += OnPurchaseFailed;
	}
	
	public void PurchaseProduct( DorberiaProduct product, bool showThanksMessage ){
		
		this.showThanksMessage = showThanksMessage;
		
		if(Application.internetReachability == NetworkReachability.NotReachable){
			UVUtil.ShowAlert("Store","Please connect to the internet to purchase an item", "Ok");
			return;
		}
		
		// A second request made while one is pending is dropped silently, with no failure
		// callback.
		if(inActivePurchase){
			return;
		}
		inActivePurchase = true;
		purchaseManager.PurchaseProduct(product);
	}
	
	private void OnPurchaseSuceeded( DorberiaProduct product ){
		SetPurchased(product.getProductIdentifier());
		Debug.Log("Purchase suceeded " + product.getProductIdentifier() + " hints " + product.getHints() );
		PurchaseOver();
		
		int numberOfPurchases = GetNumberOfPurchases()+1;
		
		SetNumberOfPurchases( numberOfPurchases );
		
		// Hints are added to the server count. A product with 10000 or more hints also switches
		// hints to unlimited.
		ServerData.instance.SetHints( (int)( ServerData.instance.GetHints() + product.getHints()) );
		
		if(product.getHints() >= 10000){
			ServerData.instance.SetHintsUnlimited();
		}
		
		foreach( LevelPack pack in PackManager.GetInstance().levelPacks ){
			if(pack.bundleIdentifier == product.getProductIdentifier()){
				pack.Unlock();
				// Pack purchase metrics are sent only if more than 30 seconds have passed since
				// the last restore. The pack is unlocked either way.
				if(Time.time - GetInstance().lastRestoredTransactions > 30){
					MetricsManager.GetInstance().NotifyPurchaseLevelPack( pack, product.getFloatPrice(), numberOfPurchases );
				}
			}
		}
		
		// Bundle products list further packs by bundle identifier. Each is unlocked without its
		// own metrics event.
		if(product.getPackIds() != null){
			foreach( string id in product.getPackIds() ){
				foreach( LevelPack pack in PackManager.GetInstance().levelPacks ){
					if(pack.bundleIdentifier == id){
						pack.Unlock();
					}
				}
			}
		}
		
		if(onPurchaseSuceeded != null) onPurchaseSuceeded(product);
		if(showThanksMessage && ServerData.debugLog) Debug.Log("thanks for purchase android");
		
		if(product.getHints() > 0){
			MetricsManager.GetInstance().NotifyPurchaseHints( product.getProductIdentifier(), (int)product.getHints(), product.getFloatPrice(), numberOfPurchases );
		}
		
		PlayerPrefs.Save();
	}
	
	private void PurchaseOver(){
		inActivePurchase = false;
	}
	
	private void OnPurchaseFailed(){
		PurchaseOver();
		
		if(onPurchaseFailed != null) onPurchaseFailed();
	}
	
	public static bool HasPurchasedSomething(){
		return GetNumberOfPurchases() > 0;
	}
	
	public static int GetNumberOfPurchases(){
		return PlayerPrefs.GetInt("NumberOfPurchases", 0);
	}
	
	private static void SetNumberOfPurchases( int numberOfPurchases ){
		PlayerPrefs.SetInt("NumberOfPurchases", numberOfPurchases);
	}
	
	public void RestoreTransactions(){
		lastRestoredTransactions = Time.time;
		Debug.Log("Purchaser Restoring Transactions");
		
		if(inActivePurchase){
			return;
		}
		showThanksMessage = false;
	}
	
	private void FinishedRestoringTransactions(){
		lastRestoredTransactions = Time.time;
		
		UVUtil.ShowAlert("Store","All purchases restored", "Ok");
		inActivePurchase = false;
	}
	
	private void RestoreTransactionFailed( string error ){
		Debug.Log("Error " + error);
		inActivePurchase = false;
		// Resetting to -10000 lets pack purchase metrics resume at once after a failed restore.
		lastRestoredTransactions = -10000;
	}
	
	
	
	private void SetPurchased( string id ){
		PlayerPrefs.SetInt("Purchased" + id, 1);
	}
	
	public bool HasPurchased( string id ){
		return PlayerPrefs.HasKey("Purchased" + id);
	}
}
