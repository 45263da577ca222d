/*
 * Singleton popup attached on first use to the scene object "Popup_PackEnd", offering next-pack
 * and replay actions whose handlers are stored statically through SetOnNext and SetOnReplay.
 */
using System;
using UnityEngine;

public class PackCompletedMenu : Menu {
    private static PackCompletedMenu instance;
    private static Action onNext;
    private static Action onReplay;

    /// <summary>
    /// Returns null, after logging an error, when the scene object is missing; because instance
    /// stays null, a later call tries again.
    /// </summary>
    public static PackCompletedMenu GetInstance() {
        if (instance == null) {
            instance = MakeInstance();
        }
        return instance;
    }

    private static PackCompletedMenu MakeInstance() {
        GameObject go = GameObject.Find("Popup_PackEnd");
        if (go == null) {
            Debug.LogError("menu not found!");
            return null;
        }
        return go.AddComponent<PackCompletedMenu>();
    }

    public override void Show() {
        // Hide stays subscribed to InGameScreen.onBack while the popup is visible and unsubscribes
        // itself, so each Show should be paired with a Hide to keep handlers from stacking.
        InGameScreen.onBack += Hide;
        base.Show();
    }

    public override void Hide() {
        InGameScreen.onBack -= Hide;
        base.Hide();
    }

    public static void SetOnNext(Action _onNext) {
        onNext = _onNext;
    }

    public static void SetOnReplay(Action _onReplay) {
        onReplay = _onReplay;
    }

    /// <summary>
    /// Named to match the object-name-plus-"Click" convention used by
    /// ObjectMapper.MapButtonsToScript; does nothing when no handler is set.
    /// </summary>
    private void Button_NextPackClick() {
        if (onNext != null) {
            onNext();
        }
    }

    private void Button_ReplayPackClick() {
        if (onReplay != null) {
            onReplay();
        }
    }
}
