using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//logic for the screen to select a level
public class LevelSelectMenu : Menu {

	private List<LevelSelectButton> levelSelectButtons;
	private static LevelSelectMenu instance = null;

	public static bool isReady = false;
	private Purchaser purchaser;

	/// <summary>
	/// Static and read by LevelSelectButton.Refresh; it is set once the buttons are built.
	/// </summary>
	public static LevelPack pack;

	private int count;

	//get the instance via the game object
	public static LevelSelectMenu GetInstance(){
		if(instance == null){
			instance = MakeInstance();
		}
		return instance;
	}

	void Start(){
		purchaser = Purchaser.GetInstance();
		purchaser.onPurchaseSuceeded += this.OnPurchasePack;
		purchaser.onPurchaseFailed += this.OnPurchaseFailed;
	}

	//extract the instance from the game object, and invoke FillLevelList to start the async generation of numbers
	private static LevelSelectMenu MakeInstance(){
		GameObject go = GameObject.Find("Screen_Pack");
		if(go == null){
			Debug.LogError("menu not found!");
			return null;
		}
		LevelSelectMenu mb = go.AddComponent<LevelSelectMenu>();
		mb.FillLevelList();
		return mb;
	}


	//create all the children level select buttons
	private void FillLevelList(){
		base.StartCoroutine(FillLevelListAsync());
	}

	//create the buttons based on the group structure we have
	private IEnumerator FillLevelListAsync(){
		levelSelectButtons = new List<LevelSelectButton>();
		// Handles four groups of 25 buttons, levels 1 to 100.
		for(int i =  0; i < 4; i ++){
			//the group
			IUIListObject item = mapper.scrollList.GetItem(i);

			//iterate on the children of the group, and when they are buttons, create the logic ones
			foreach(Transform child in item.transform){
				this.count ++;
				// Yields on every second child so building the buttons is spread over frames.
				if(count%2 == 0){
					yield return true;
				}
				if(child.name.Contains("Button_Level_")){
					LevelSelectButton button = child.gameObject.AddComponent<LevelSelectButton>();
					// Takes the number after the 14-character "Button_Level_" prefix followed by
					// one more character; levelIndex is added to i*25, so button 3 in group 2 is
					// level 28.
					int levelIndex = int.Parse(child.name.Remove(0,14));
					button.level = (i)*25 + levelIndex;
					button.onClick = LevelClick;
					this.levelSelectButtons.Add(button);
				}else if(child.name == "Text_1-25"){
					SpriteText text = child.GetComponent<SpriteText>();
					text.Text = ((i)*25 + 1) + "" + "-" + ((i+1)*25);
				}
			}
		}
		
		isReady = true;
	}


	//show the current pack
	public override void Show () {
		this.Show(pack);
	}
	
	//Show the screen for this pack
	public void Show(LevelPack _pack){
		StartCoroutine(ShowAsync(_pack));
	}
	//show the pack, but move the screen to the corresponding level
	public void Show(LevelPack pack, int level){
		this.Show(pack);
		// Scrolls to the group of 25 holding the level, for example level 30 goes to group 1.
		mapper.scrollList.ScrollToItem(level/25,0.1f);
	}
	//it is async to wait until the level buttons have been created, once done show the UI
	IEnumerator ShowAsync(LevelPack pack){
		// Waits until FillLevelListAsync has made every button, because UpdateStarsAndLocks walks
		// that list.
		while(!isReady){
			yield return true;
		}
		LevelSelectMenu.pack = pack;
		mapper.texts["Text_PackName"].Text = (pack.order + 1).ToString("00") + "." + pack.name;
		this.UpdateStarsAndLocks();
		
		base.Show();
		yield break;
	}
	//assign the data to the level buttons
	private void UpdateStarsAndLocks(){
		foreach(LevelSelectButton button in levelSelectButtons){
			button.stars = pack.GetStarsForLevel(button.level);
			button.isLocked = pack.IsLevelLocked(button.level);
			button.Refresh();
		}
	}

	
	//upon clicking a level, take the user to the game screen for that level, but if locked (i.e. after trial was used) go to the lock-trial theme
	private void LevelClick(int level){
		if(pack.IsLevelLocked(level)){
			return;
		}
			
		// A locked pack still plays its first trialLevels levels; past them the trial purchase
		// menu opens.
		if(!pack.IsLocked() || level <= pack.trialLevels){
			Hide();
			InGameScreen.GetInstance().Show(pack, level);
		}else{
			string otherPrice = string.Empty;
			DorberiaProduct allPacksProduct = ServerData.instance.GetAllPacksProduct();
			if(allPacksProduct != null){
				otherPrice = "$" + allPacksProduct.getPrice();
			}
			// Every one of the three outcomes calls UnreigisterDelegatesTrial, so the handlers run
			// once per offer.
			TrialCompleteMenu.GetInstance().onBuy += OnBuyPack;
			TrialCompleteMenu.GetInstance().onDismiss += OnDismissPack;
			TrialCompleteMenu.GetInstance().onBuyAll += OnBuyAllPacks;
			TrialCompleteMenu.GetInstance().Show(pack, "$" + pack.GetPrice(), otherPrice);
		}
	}

	//unregister the delegate for the buy actions and dismiss
	private void UnreigisterDelegatesTrial(){
		TrialCompleteMenu.GetInstance().onBuy -= OnBuyPack;
		TrialCompleteMenu.GetInstance().onDismiss -= OnDismissPack;
		TrialCompleteMenu.GetInstance().onBuyAll -= OnBuyAllPacks;
	}

	//Buy this pack
	private void OnBuyPack(LevelPack pack){
		this.UnreigisterDelegatesTrial();
		if(ServerData.ready){
			Dictionary<string, DorberiaProduct> products = ServerData.instance.GetLevelPacksForSale();
			// Fails if the store list has no entry for the pack's bundleIdentifier.
			purchaser.PurchaseProduct(products[pack.bundleIdentifier],true);
		}else{
			UVUtil.ShowAlert("Buy Pack","Please connect to the internet to buy a pack","Ok");
		}
	}
	//Buy all packs
	private void OnBuyAllPacks(){
		this.UnreigisterDelegatesTrial();
		DorberiaProduct product = ServerData.instance.GetAllPacksProduct();
		if(ServerData.ready && product != null){
			Purchaser.GetInstance().PurchaseProduct(product,true);
		}else{
			UVUtil.ShowAlert("Buy Pack","Please connect to the internet to buy a pack","Ok");
		}
	}
	//dismiss the payment dialog
	private void OnDismissPack(){
		this.UnreigisterDelegatesTrial();
	}
	#region singleEvents
	//go back to screen to select a pack
	private void Button_BackClick(){
		this.Hide ();
		PackSelectMenu.GetInstance().Show();
	}

	private void OnPurchasePack(DorberiaProduct product){
	}
	private void OnPurchaseFailed(){
	}

	protected override void OnBack(){
		this.Button_BackClick();
	}
	#endregion
}
