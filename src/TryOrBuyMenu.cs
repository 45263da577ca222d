/*
 * Popup that offers a trial or a purchase of a level pack, attached on first use to a named scene
 * object. Show stores the pack and fills the body and price texts. Each button handler hides the
 * popup before invoking its callback, passing the stored pack to onTry or onBuy.
 */
using UnityEngine;
using System;
using IAP.Base;

public class TryOrBuyMenu : Menu
{
	public Action<LevelPack> onTry;
	public Action<LevelPack> onBuy;
	public Action onDismiss;

	private LevelPack pack;
	
	private static TryOrBuyMenu instance;
	public static TryOrBuyMenu GetInstance()
	{
		if (instance == null)
			instance = MakeInstance ();
		return instance;
	}
	
	/// <summary>
	/// Returns null when the object is missing, so GetInstance tries again on its next call.
	/// </summary>
	private static TryOrBuyMenu MakeInstance()
	{
		GameObject menuGO = GameObject.Find ("Popup_TryPack_01");
		if (menuGO == null)
		{
			Debug.LogError("menu not found!");
			return null;
		}
		TryOrBuyMenu menu =  menuGO.AddComponent<TryOrBuyMenu>();
		
		return menu;	
	}
	
	public void Show(LevelPack pack, string price)
	{
		this.pack = pack;
		// The body and right-hand label both show the given price string unchanged.
		mapper.texts["Text_Body"].Text = "Play the first 10 levels for FREE, or unlock all levels for  " + price;
		mapper.texts["Text_Right"].Text = price;		
		base.Show ();
	}
	
	public override void Hide ()
	{
		base.Hide ();
	}
	
	private void Button_BuyClick()
	{
		Hide ();
		if (onBuy != null) 
		{
			onBuy (pack);
		}
	}
	
	private void Button_TrialClick()
	{
		Hide();
		if (onTry != null)
		{
			onTry(pack);
		}
	}

	private void Button_CloseClick()
	{
		Hide();
		if (onDismiss != null)
		{
			onDismiss();
		}
	}	
}
