/*
 * Runs Google Play in-app billing for hint packs and level packs. Awake initialises billing with
 * the public key. Once billing is reported supported, one coroutine loads the product lists from
 * ServerData, and another waits for them and then queries the store for purchases still owned.
 * Owned and new purchases go through ConsumeProduct: hint packs are consumed first and granted
 * when consumption succeeds, while unlimited hints and level packs are granted at once through
 * onPurchaseSuceeded. Both failure events invoke onPurchaseFailed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class InAppPurchasesManagerAndroid : MonoBehaviour
{
	public System.Action<DorberiaProduct> onPurchaseSuceeded;
	public System.Action onPurchaseFailed;
	
	private DorberiaProduct[] hintProducts;
	private Dictionary<string, DorberiaProduct> levelPacksProducts;
	/// <summary>
	/// False until billingSupportedEvent runs; CanMakePayments reports it.
	/// </summary>
	private bool billingSupported;
	
	static string publicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	public static InAppPurchasesManagerAndroid instance;
	
	public static InAppPurchasesManagerAndroid GetInstance() {
		if(instance != null) {
			return instance;
		}
		
		// AddComponent runs Awake at once, which sets instance, so the new component is returned.
		GameObject go = new GameObject("InAppPurchasesManager");
		go.AddComponent<InAppPurchasesManagerAndroid>();
		return instance;
	}
	
	void Awake () {
		// A second component destroys itself, leaving the first instance and its single billing
		// initialisation in place.
		if(instance != null) {
			if(ServerData.debugLog) Debug.Log("Singleton violation InAppPurchaseManager");
			Destroy(this);
			return;
		}
		instance = this;
		GoogleIAB.init(publicKey);
	}
	
	public DorberiaProduct[] getHintProducts() {
		return hintProducts;
	}
	
	public Dictionary<string, DorberiaProduct> getLevelPackProducts() {
		return levelPacksProducts;
	}
	
	public void PurchaseProduct(DorberiaProduct product)
	{
		if(ServerData.debugLog) Debug.Log("Android Purchase " + product.getProductIdentifier());
		
		// In the editor nothing is sent to the store, so no purchase event follows.
		if (!Application.isEditor) {
			GoogleIAB.purchaseProduct(product.getProductIdentifier());
		}
	}
	
	/// <summary>
	/// Starts far in the past so the first request never waits.
	/// </summary>
	float lastRequest = -10000;
	
	IEnumerator RequestProductData() {
		if(ServerData.debugLog) Debug.LogWarning("RequestProductData");
		
		// Requests closer than one second apart are delayed by one second.
		if(Time.time - lastRequest < 1) {
			yield return new WaitForSeconds(1f);
		}
		
		lastRequest = Time.time;
		
		// Yielding true resumes on the next frame, so this polls once per frame until the server
		// data is ready.
		while(!ServerData.ready) {
			yield return true;
		}
		
		hintProducts = ServerData.instance.GetHintPacksForSale();
		levelPacksProducts = ServerData.instance.GetLevelPacksForSale();
		
		// Both lists are stored before this check, so a null result is what the getters return.
		if(hintProducts == null) {
			Debug.LogWarning("No hint packs identifiers found!");
			yield break;
		}
		if(levelPacksProducts == null) {
			Debug.LogWarning("No level packs identifiers found!");
			yield break;
		}
	}
	
	void OnEnable()
	{
		// Listens to all the IAP events
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}
	
	void OnDisable()
	{
		// Removes all event handlers
		GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}
	
	public void TestPurchase() {
		GoogleIAB.purchaseProduct("android.test.purchased");
	}
	
	public bool CanMakePayments()
	{
        return billingSupported;
	}
	
	IEnumerator ConsumeProducts() {
		yield return new WaitForSeconds(1f);
		// Waits frame by frame until RequestProductData has filled both lists, since the query
		// needs every identifier.
		while(hintProducts == null) {
			yield return true;
		}
		
		while(levelPacksProducts == null) {
			yield return true;
		}
		
		Debug.Log("Consuming products check");
		// Check for unconsumed purchases
		string[] skus = new string[hintProducts.Length + levelPacksProducts.Count];
		int i = 0;
		
		foreach (var product in hintProducts) {
			skus[i] = product.getProductIdentifier();
			i++;
		}
		
		foreach (var kvp in levelPacksProducts) {
			skus[i] = kvp.Value.getProductIdentifier();
			i++;
		}
		
		GoogleIAB.queryInventory(skus);
	}
	
	#region Event Listeners
	
	void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		// Make sure we actually have some IAPs to consume
		if (purchases == null)
		{
			Debug.Log( "No Purchases Pending Consumption");
			
			return;
		}
		
		Debug.Log( purchases.Count + " Purchases Pending Consumption");
		
		// Each owned purchase is settled the same way as a new one: consumed if it is a hint pack,
		// granted otherwise.
		foreach (GooglePurchase purchase in purchases)
		{
			ConsumeProduct(purchase);
		}
	}
	
	void billingSupportedEvent()
	{
		if(ServerData.debugLog) Debug.LogWarning("billingSupportedEvent");
		
		billingSupported = true;
		
		// Both coroutines start only here, so products are loaded and owned purchases are checked
		// only when billing is supported.
		StartCoroutine(RequestProductData());
		StartCoroutine(ConsumeProducts());
	}
	
	void billingNotSupportedEvent( string error )
	{
		Debug.Log( "billingNotSupportedEvent: " + error );
		billingSupported = false;
	}
	
	void queryInventoryFailedEvent( string error )
	{
		Debug.Log( "queryInventoryFailedEvent: " + error );
	}
	
	void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
	{
		Debug.Log( "purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature );
	}
	
	void purchaseSucceededEvent( GooglePurchase purchase )
	{
		Debug.Log( "purchaseSucceededEvent: " + purchase );
		
		if(ServerData.debugLog) Debug.Log("purchaseSucceededEvent: " + purchase.productId);
		
		Debug.Log("purchased product: " + purchase.productId);
		
		// Hint products pass through ConsumeProduct: hint packs fire onPurchaseSuceeded from
		// consumePurchaseSucceededEvent, unlimited hints at once.
		if(purchase.productId.Contains("hintpack") || purchase.productId.Contains("unlimitedhints")) {
			ConsumeProduct(purchase);
			return;
		}
		
		// Level packs are not consumed; the callback fires directly with the matching product from
		// the server list.
		foreach (var product in levelPacksProducts.Values) {
			if(product.getProductIdentifier() == purchase.productId) {
				if(onPurchaseSuceeded != null) {
					onPurchaseSuceeded(product);
				}
				return;
			}
		}
		
		Debug.LogError("Package Idnetifier not found " + purchase.productId);
	}
	
	void ConsumeProduct(GooglePurchase purchase) {
		if(ServerData.debugLog) Debug.Log("Consume purchase " + purchase.productId);
		
		// Identifiers are classified by substring. Matches containing "hintpack" are consumed with
		// the store, and their grant arrives later through consumePurchaseSucceededEvent; other
		// hint matches are granted here.
		if(purchase.productId.Contains("hintpack") || purchase.productId.Contains("unlimitedhints")) {
			foreach (DorberiaProduct product in hintProducts) {
				if(product.getProductIdentifier() == purchase.productId) {
					if(purchase.productId.Contains("hintpack")) {
						GoogleIAB.consumeProduct(product.getProductIdentifier());
					}
					else {
						onPurchaseSuceeded(product);
					}
					return;
				}
			}
		}
		
		//if its not a hint purchase, its a level pack
		
		foreach (var product in levelPacksProducts.Values) {
			// Reached for any identifier not matched among the hint products; an identifier that
			// matches nothing here is dropped without a log.
			if(product.getProductIdentifier() == purchase.productId) {
				onPurchaseSuceeded(product);
				return;
			}
		}
	}
	
	void purchaseFailedEvent( string error )
	{
		Debug.Log( "purchaseFailedEvent: " + error );
		// Store purchase failures and consume failures invoke the same callback, without the error
		// text.
		if (onPurchaseFailed != null) onPurchaseFailed();
	}
	
	void consumePurchaseSucceededEvent( GooglePurchase purchase )
	{
		Debug.Log( "consumePurchaseSucceededEvent: " + purchase );
		
		// Fires once for each hint product whose identifier matches the consumed purchase.
		foreach (DorberiaProduct product in hintProducts) {
			if(product.getProductIdentifier() == purchase.productId) {
				if(onPurchaseSuceeded != null) {
					onPurchaseSuceeded(product);
				}
			}
		}
	}
	
	void consumePurchaseFailedEvent( string error )
	{
		Debug.Log( "consumePurchaseFailedEvent: " + error );
		if (onPurchaseFailed != null) onPurchaseFailed();
	}
	
	#endregion
}
