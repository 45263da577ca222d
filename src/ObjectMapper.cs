/*
 * Walks a GameObject hierarchy once and indexes its UI components by the name of the GameObject
 * that carries them, so menus can look up a child button, text or sprite by name. MapAll records
 * the root and reads the list-item and panel components from the root only. It then resets every
 * dictionary and recurses through DoMapping over all descendants, depth-first. When blocking is
 * set, nested panels below the root are recorded in gameObjects but their components and subtrees
 * are skipped. MapButtonsToScript reads the buttons dictionary, so it must run after a mapping.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectMapper {
    public Dictionary<string, SpriteText> texts;
    public Dictionary<string, UIButton> buttons;
    public Dictionary<string, UISlider> sliders;
    public Dictionary<string, PackedSprite> sprites;
    public Dictionary<string, EZScreenPlacement> placements;
    public Dictionary<string, UITextField> textFields;
    public Dictionary<string, UIStateToggleBtn> toggleButtons;
    public Dictionary<string, GameObject> gameObjects;
    public UIPanel panel;
    public UIBistateInteractivePanel popupPanel;
    public UIScrollList scrollList;
    public UIProgressBar progressBar;
    /// <summary>
    /// Taken from the root's UIListItemContainer, falling back to its UIListItem; null when the
    /// root has neither.
    /// </summary>
    public IUIListObject listObject;
    /// <summary>
    /// When true, DoMapping stops at any descendant that has its own panel, so that subtree's
    /// components are not collected here.
    /// </summary>
    private bool blockingPanels;
    /// <summary>
    /// Root of the last MapAll, so the blocking check never stops at the root itself even when the
    /// root is a panel.
    /// </summary>
    private GameObject origin;

    /// <summary>
    /// Leaves all dictionaries null until MapAll or BlockingMapAll is called.
    /// </summary>
    public ObjectMapper() {
    }

    public ObjectMapper(GameObject gameObject) {
        this.MapAll(gameObject);
    }

    public ObjectMapper(GameObject gameObject, bool blocking) {
        this.blockingPanels = blocking;
        this.MapAll(gameObject);
    }

    public virtual void BlockingMapAll(GameObject gameObject) {
        this.blockingPanels = true;
        this.MapAll(gameObject);
    }

    /// <summary>
    /// Each call replaces the dictionaries with new empty ones, so results of an earlier mapping
    /// are dropped rather than merged.
    /// </summary>
    public virtual void MapAll(GameObject gameObject) {
        this.origin = gameObject;
        this.listObject = gameObject.GetComponent<UIListItemContainer>();
        if (this.listObject == null) {
            this.listObject = gameObject.GetComponent<UIListItem>();
        }
        this.popupPanel = gameObject.GetComponent<UIBistateInteractivePanel>();
        this.panel = gameObject.GetComponent<UIPanel>();
        this.texts = new Dictionary<string, SpriteText>();
        this.buttons = new Dictionary<string, UIButton>();
        this.sliders = new Dictionary<string, UISlider>();
        this.sprites = new Dictionary<string, PackedSprite>();
        this.placements = new Dictionary<string, EZScreenPlacement>();
        this.textFields = new Dictionary<string, UITextField>();
        this.toggleButtons = new Dictionary<string, UIStateToggleBtn>();
        this.gameObjects = new Dictionary<string, GameObject>();
        this.DoMapping(gameObject);
    }

    private void DoMapping(GameObject gameObject) {
        // Added before the blocking check, so a skipped nested panel can still be found by name.
        // Keys are names, so if two objects in the tree share a name, only the one visited last is
        // kept.
        this.gameObjects[gameObject.name] = gameObject;
        if (this.blockingPanels && gameObject != this.origin) {
            if (gameObject.GetComponent<UIBistateInteractivePanel>() != null || gameObject.GetComponent<UIPanel>() != null) {
                return;
            }
        }
        UIButton button = gameObject.GetComponent<UIButton>();
        SpriteText spriteText = gameObject.GetComponent<SpriteText>();
        UISlider slider = gameObject.GetComponent<UISlider>();
        PackedSprite packedSprite = gameObject.GetComponent<PackedSprite>();
        UIScrollList foundScrollList = gameObject.GetComponent<UIScrollList>();
        UIProgressBar foundProgressBar = gameObject.GetComponent<UIProgressBar>();
        EZScreenPlacement placement = gameObject.GetComponent<EZScreenPlacement>();
        UITextField textField = gameObject.GetComponent<UITextField>();
        UIStateToggleBtn toggleButton = gameObject.GetComponent<UIStateToggleBtn>();
        // Only one scroll list and one progress bar are kept; if several objects carry one, the
        // last one visited in depth-first order wins.
        if (foundScrollList != null) {
            this.scrollList = foundScrollList;
        }
        if (foundProgressBar != null) {
            this.progressBar = foundProgressBar;
        }
        if (button != null) {
            this.buttons[button.gameObject.name] = button;
        }
        if (spriteText != null) {
            this.texts[spriteText.gameObject.name] = spriteText;
        }
        if (slider != null) {
            this.sliders[slider.gameObject.name] = slider;
        }
        if (packedSprite != null) {
            this.sprites[packedSprite.gameObject.name] = packedSprite;
        }
        if (placement != null) {
            this.placements[placement.gameObject.name] = placement;
        }
        if (textField != null) {
            this.textFields[textField.gameObject.name] = textField;
        }
        if (toggleButton != null) {
            this.toggleButtons[toggleButton.gameObject.name] = toggleButton;
        }
        // Children are visited in transform order, with one level of recursion per level of
        // hierarchy depth.
        foreach (Transform transform in gameObject.transform) {
            this.DoMapping(transform.gameObject);
        }
    }

    /// <summary>
    /// Routes every mapped button's click to a method on script named after the button's object
    /// plus "Click"; for example, an object "Button_Back" calls "Button_BackClick".
    /// </summary>
    public void MapButtonsToScript(MonoBehaviour script) {
        foreach (UIButton item in this.buttons.Values) {
            item.scriptWithMethodToInvoke = script;
            item.methodToInvoke = item.gameObject.name + "Click";
        }
    }
}
