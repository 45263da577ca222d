// Stand-in for the EZGUI user-interface plug-in: buttons that the host taps, texts, sprites,
// sliders, panels that remember whether they are shown, and scroll lists that hold their items.
// Only the members the game calls; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct POINTER_INFO {
	public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, MOVE, MOVE_OFF, RELEASE_OFF, DRAG }

	public INPUT_EVENT evt;
	public bool isTap;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

/// <summary>What buttons and toggles share: a colour, input delegates and the method a tap invokes.</summary>
public class AutoSpriteControlBase : MonoBehaviour {
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public Color color = Color.white;
	[NonSerialized] EZInputDelegate inputDelegates;

	public Color Color { get { return color; } }

	public void SetColor(Color c) { color = c; }

	public void AddInputDelegate(EZInputDelegate del) { inputDelegates += del; }

	/// <summary>Host: a tap is a press and a release.</summary>
	public virtual void Tap() {
		Press();
		Release();
	}

	/// <summary>Host: sends PRESS to the input delegates.</summary>
	public void Press() { Send(POINTER_INFO.INPUT_EVENT.PRESS); }

	/// <summary>Host: sends RELEASE and TAP to the input delegates, then invokes the method by name.</summary>
	public void Release() {
		Send(POINTER_INFO.INPUT_EVENT.RELEASE);
		Send(POINTER_INFO.INPUT_EVENT.TAP);
		if (scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke)) scriptWithMethodToInvoke.Invoke(methodToInvoke, 0);
	}

	void Send(POINTER_INFO.INPUT_EVENT evt) {
		POINTER_INFO ptr = new POINTER_INFO { evt = evt, isTap = true };
		if (inputDelegates != null) inputDelegates(ref ptr);
	}
}

public class UIButton : AutoSpriteControlBase { }

public class UIStateToggleBtn : AutoSpriteControlBase {
	public AudioSource soundToPlay;
	public int StateNum;

	public void SetState(int s) { StateNum = s; }

	/// <summary>A tap moves to the other of the two states before invoking.</summary>
	public override void Tap() {
		StateNum = 1 - StateNum;
		if (soundToPlay != null) soundToPlay.Play();
		base.Tap();
	}
}

public class SpriteText : MonoBehaviour {
	public string text = "";
	public Color color = Color.white;
	public bool hidden;

	public string Text { get { return text; } set { text = value; } }
	public void SetColor(Color c) { color = c; }
	public void Hide(bool tf) { hidden = tf; }
}

public class PackedSprite : MonoBehaviour {
	public Color color = Color.white;
	public Vector3 offset;

	public void SetColor(Color c) { color = c; }
	public void SetOffset(Vector3 o) { offset = o; }
}

public class UISlider : MonoBehaviour {
	public float Value;
}

public class UIProgressBar : MonoBehaviour { }

public class UITextField : MonoBehaviour { }

public class EZScreenPlacement : MonoBehaviour {
	public void PositionOnScreen() { }
}

/// <summary>A panel keeps whether it is shown; a dismissed panel stays active.</summary>
public class UIPanelBase : MonoBehaviour {
	public bool IsShowing;

	public void BringIn() { IsShowing = true; }
	public void Dismiss() { IsShowing = false; }
}

public class UIPanel : UIPanelBase { }

public class UIBistateInteractivePanel : UIPanelBase {
	public void Reveal() { BringIn(); }
	public void Hide() { Dismiss(); }
}

public interface IUIListObject {
	GameObject gameObject { get; }
	Transform transform { get; }
}

public class UIListItemContainer : MonoBehaviour, IUIListObject { }

public class UIListItem : UIButton, IUIListObject { }

/// <summary>Holds its items in order: the children it starts with, then those made by CreateItem.</summary>
public class UIScrollList : MonoBehaviour {
	[NonSerialized] List<IUIListObject> items;
	public int scrolledToItem;

	List<IUIListObject> Items {
		get {
			if (items != null) return items;
			items = new List<IUIListObject>();
			foreach (Transform child in transform) {
				IUIListObject item = ItemOf(child.gameObject);
				if (item != null) items.Add(item);
			}
			return items;
		}
	}

	static IUIListObject ItemOf(GameObject go) {
		IUIListObject item = go.GetComponent<UIListItemContainer>();
		return item ?? go.GetComponent<UIListItem>();
	}

	public int Count { get { return Items.Count; } }

	public IUIListObject GetItem(int index) { return Items[index]; }

	public IUIListObject CreateItem(GameObject prefab) {
		GameObject go = (GameObject)Instantiate(prefab);
		go.transform.parent = transform;
		IUIListObject item = ItemOf(go) ?? go.AddComponent<UIListItemContainer>();
		Items.Add(item);
		return item;
	}

	public void RemoveItem(IUIListObject item, bool doDestroy) {
		if (Items.Remove(item) && doDestroy) Destroy(item.gameObject);
	}

	public void RemoveItem(int index, bool doDestroy) { RemoveItem(Items[index], doDestroy); }

	public void ClearList(bool destroy) {
		foreach (IUIListObject item in Items.ToArray()) RemoveItem(item, destroy);
	}

	public void ScrollToItem(int index, float scrollTime) { scrolledToItem = index; }
}
