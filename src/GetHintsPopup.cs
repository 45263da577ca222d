/*
 * Runs the hint-pack store popup. On first access it attaches to Popup_GetHints and binds one
 * HintPurchaseButton per pack from ServerData to the numbered buttons. Pressing a pack starts a
 * purchase through Purchaser and closes the popup; a successful purchase refreshes the in-game
 * screen.
 */
using UnityEngine;

public class GetHintsPopup : Menu {

    private static GetHintsPopup instance;
	
	private Purchaser purchaser;
 	
    public static GetHintsPopup GetInstance() {
        if (instance == null) {
            instance = MakeInstance();
        }
        return instance;
    }

    private static GetHintsPopup MakeInstance() {
        GameObject go = GameObject.Find("Popup_GetHints");
        if (!go) {
            Debug.LogError("menu not found!");
            return null;
        }
        GetHintsPopup popup = go.AddComponent<GetHintsPopup>();
		popup.FillList();
        return popup;
    }
	
	
	public override void Show() {
		// Removed again in Hide, so each Show needs a matching Hide, or back handlers pile up.
		InGameScreen.onBack += this.Hide;
		base.Show();
	}
	
	public override void Hide() {
		 InGameScreen.onBack -= this.Hide;
		base.Hide();
	}
	
	
	
	void Start() {
		purchaser = Purchaser.GetInstance();
	}
	
	void FillList() {
		int i = 0;
		foreach (DorberiaProduct product in ServerData.instance.GetHintPacksForSale()) {
			if (product.getProductIdentifier().Contains("hintpack4")) {
				continue;
			}
			// The counter goes up only for packs that are kept, so packs A, hintpack4, B land on
			// Button_HintsPack_01 and Button_HintsPack_02.
			HintPurchaseButton button = mapper.buttons["Button_HintsPack_0"+(++i)].gameObject.AddComponent<HintPurchaseButton>();
			button.LoadProduct(product, i);
			button.onClick = OnPurchase;
		}
	}
	
	void Button_HintsPack_01Click() {
		
	}
	
	void Button_HintsPack_02Click() {
		
	}
	
	void Button_HintsPack_03Click() {
		
	}
	
	void Button_HintsPack_04Click() {
		
	}
	
	void Button_CloseClick() {
		Hide();
	}
	
	protected override void OnBack() {
		Button_CloseClick();
	}
	
	void OnPurchase(DorberiaProduct product) {
		Debug.LogWarning("Handle Purchase "+product.getProductIdentifier());
		
		// Subscribes just for this attempt; both outcome handlers unsubscribe, so one purchase
		// produces a single callback.
		purchaser.onPurchaseSuceeded += OnPurchaseSucceeded;
		purchaser.onPurchaseFailed += OnPurchaseFailed;
		purchaser.PurchaseProduct(product, true);
		Hide();
	}
	
	void OnPurchaseSucceeded(DorberiaProduct product) {
		purchaser.onPurchaseSuceeded -= OnPurchaseSucceeded;
		purchaser.onPurchaseFailed -= OnPurchaseFailed;
		InGameScreen.GetInstance().UpdateVisual();
	}
	
	void OnPurchaseFailed() {
		purchaser.onPurchaseSuceeded -= OnPurchaseSucceeded;
		purchaser.onPurchaseFailed -= OnPurchaseFailed;
	}
}
