/*
 * Singleton popup on "Popup_StateUnsolvable" that shows a message and, on OK, hides itself and
 * calls onRestart.
 */
using System;
using UnityEngine;

public class StateUnsolvablePopup : Menu {
    public Action onRestart;
    private static StateUnsolvablePopup instance;

    public static StateUnsolvablePopup GetInstance() {
        if (instance == null) {
            instance = MakeInstance();
        }
        return instance;
    }

    private static StateUnsolvablePopup MakeInstance() {
        GameObject go = GameObject.Find("Popup_StateUnsolvable");
        if (go == null) {
            Debug.LogError("menu not found!");
            return null;
        }
        return go.AddComponent<StateUnsolvablePopup>();
    }

    /// <summary>
    /// Sets the body text before showing and registers Hide with InGameScreen.onBack until Hide
    /// removes it.
    /// </summary>
    public void Show(string message) {
        this.mapper.texts["Text_Body"].Text = message;
        InGameScreen.onBack += Hide;
        base.Show();
    }

    public override void Hide() {
        InGameScreen.onBack -= Hide;
        base.Hide();
    }

    private void Button_OKClick() {
        // Hides before invoking onRestart, so the callback runs with the popup already closed.
        this.Hide();
        if (this.onRestart != null) {
            this.onRestart();
        }
    }
}
