/*
 * Singleton popup on "Popup_TryPack_02" with buy, buy-all and close buttons. Show stores the pack
 * and the two price labels and hooks Hide to InGameScreen.onBack. Every button hides the popup
 * first and then raises its matching callback, passing the stored pack only to onBuy.
 */
using System;
using UnityEngine;

public class TrialCompleteMenu : Menu {
    public Action<LevelPack> onBuy;
    public Action onBuyAll;
    public Action onDismiss;
    /// <summary>
    /// Kept from the last Show so that Button_BuyClick can report which pack to buy.
    /// </summary>
    private LevelPack pack;
    private static TrialCompleteMenu instance;

    public static TrialCompleteMenu GetInstance() {
        if (instance == null) {
            instance = MakeInstance();
        }
        return instance;
    }

    private static TrialCompleteMenu MakeInstance() {
        GameObject go = GameObject.Find("Popup_TryPack_02");
        if (go == null) {
            Debug.LogError("menu not found!");
            return null;
        }
        return go.AddComponent<TrialCompleteMenu>();
    }

    /// <summary>
    /// price and priceAll are shown exactly as given, with no formatting.
    /// </summary>
    public void Show(LevelPack pack, string price, string priceAll) {
        this.pack = pack;
        this.mapper.texts["Text_Right"].Text = price;
        this.mapper.texts["Text_Right_All"].Text = priceAll;
        InGameScreen.onBack += Hide;
        base.Show();
    }

    public override void Hide() {
        InGameScreen.onBack -= Hide;
        base.Hide();
    }

    private void Button_BuyClick() {
        this.Hide();
        if (this.onBuy != null) {
            this.onBuy(this.pack);
        }
    }

    private void Button_CloseClick() {
        this.Hide();
        if (this.onDismiss != null) {
            this.onDismiss();
        }
    }

    /// <summary>
    /// Named so that the "Button_Buy_All" object routes here under the object-name-plus-"Click"
    /// convention.
    /// </summary>
    private void Button_Buy_AllClick() {
        this.Hide();
        if (this.onBuyAll != null) {
            this.onBuyAll();
        }
    }
}
