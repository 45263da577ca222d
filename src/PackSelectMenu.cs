/*
 * Level pack selection screen, attached on first use to "Screen_LevelPacks". Creation starts a
 * coroutine that builds one list row per level pack, waits briefly for server data, then adds rows
 * for unpurchased sale packs. isReady turns true only when that coroutine finishes, and Show waits
 * on it. Clicking an unlocked pack opens level select, while a locked one opens the try-or-buy
 * popup with temporary handlers that each outcome removes. Any purchase reported by the shared
 * Purchaser refreshes the rows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PackSelectMenu : Menu {
    private static PackSelectMenu instance;
    private List<LevelPackItem> levelPackItems;
    private List<SalePackItem> salePackItems;
    private Purchaser purchaser;
    /// <summary>
    /// Static, so it is shared; set once FillPackListAsync completes and not reset here.
    /// </summary>
    public static bool isReady;
    /// <summary>
    /// True from the end of AsycShow until Hide; click handlers check it so they ignore input while
    /// the screen is not shown.
    /// </summary>
    public static bool isShowing;

    public static PackSelectMenu GetInstance() {
        if (instance == null) {
            instance = MakeInstance();
        }
        return instance;
    }

    private static PackSelectMenu MakeInstance() {
        GameObject go = GameObject.Find("Screen_LevelPacks");
        if (go == null) {
            Debug.LogError("menu not found!");
            return null;
        }
        PackSelectMenu packSelectMenu = go.AddComponent<PackSelectMenu>();
        // Filling starts here, not in Start, so it begins as soon as the component is added.
        packSelectMenu.FillPackList();
        return packSelectMenu;
    }

    private void Start() {
        this.purchaser = Purchaser.GetInstance();
        // Any successful purchase, not only pack purchases started on this screen, reruns
        // UpdateItems.
        this.purchaser.onPurchaseSuceeded += this.OnPurchasePack;
        this.purchaser.onPurchaseFailed += this.OnPurchaseFailed;
    }

    /// <summary>
    /// Opens the store only when server data is ready; otherwise it shows an alert and the screen
    /// stays up.
    /// </summary>
    private void Button_GetMoreHintsClick() {
        if (!PackSelectMenu.isShowing) {
            return;
        }
        if (ServerData.ready) {
            this.Hide();
            Store.GetInstance().Show();
        }
        else {
            UVUtil.ShowAlert("Store", "Please connect to the internet to access the store", "Ok");
        }
    }

    private void Button_GetMoreLevelsClick() {
        this.Button_GetMoreHintsClick();
    }

    public override void Show() {
        this.StartCoroutine(this.AsycShow());
    }

    /// <summary>
    /// Polls once per frame until the list is built, so a Show called early still completes later,
    /// with UpdateItems run before the base Show.
    /// </summary>
    private IEnumerator AsycShow() {
        while (!PackSelectMenu.isReady) {
            yield return true;
        }
        PackSelectMenu.isShowing = true;
        this.UpdateItems();
        base.Show();
        yield break;
    }

    public override void Hide() {
        PackSelectMenu.isShowing = false;
        base.Hide();
    }

    private void Button_BackClick() {
        if (!PackSelectMenu.isShowing) {
            return;
        }
        this.Hide();
        MainMenu.GetInstance().Show();
    }

    protected override void OnBack() {
        this.Button_BackClick();
    }

    private void FillPackList() {
        this.StartCoroutine(this.FillPackListAsync());
    }

    /// <summary>
    /// Yields one frame before each row, so building many rows is spread over frames.
    /// </summary>
    private IEnumerator FillPackListAsync() {
        this.levelPackItems = new List<LevelPackItem>();
        this.salePackItems = new List<SalePackItem>();
        PackManager packManager = PackManager.GetInstance();
        this.mapper.scrollList.ClearList(true);
        foreach (LevelPack levelPack in packManager.levelPacks) {
            yield return true;
            // Each row is created in the scroll list from the "MenuItems/Button_Pack_01" resource,
            // and a LevelPackItem is added to it at run time.
            IUIListObject listObject = this.mapper.scrollList.CreateItem((GameObject)UnityEngine.Resources.Load("MenuItems/Button_Pack_01"));
            GameObject go = listObject.gameObject;
            var levelPackItem = go.AddComponent<LevelPackItem>();
            levelPackItem.LoadPack(levelPack);
            levelPackItem.onClick += this.OnLoadPack;
            this.levelPackItems.Add(levelPackItem);
        }
        float start = Time.time;
        // Waits in 0.1-second steps for server data while the device reports network reachability,
        // giving up after about 3 seconds of game time; a device with no reachability skips the
        // wait.
        while (!ServerData.ready && Application.internetReachability != NetworkReachability.NotReachable) {
            yield return new WaitForSeconds(0.1f);
            if (Time.time - start > 3f) {
                break;
            }
        }
        if (ServerData.GetInstance().GetSalePacks() != null) {
            foreach (System.Collections.Hashtable salePack in ServerData.GetInstance().GetSalePacks().Values) {
                if (Purchaser.GetInstance().HasPurchased(salePack["id"].ToString())) {
                    continue;
                }
                bool locked = false;
                // Sale rows are added only while at least one level pack is locked; when none is
                // locked, the loop over sale packs ends and no further sale rows appear.
                foreach (LevelPack levelPack in packManager.levelPacks) {
                    if (levelPack.IsLocked()) {
                        locked = true;
                        break;
                    }
                }
                if (!locked) {
                    break;
                }
                yield return true;
                IUIListObject listObject = this.mapper.scrollList.CreateItem((GameObject)UnityEngine.Resources.Load("MenuItems/Button_Pack_Sale"));
                GameObject go = listObject.gameObject;
                var salePackItem = go.AddComponent<SalePackItem>();
                salePackItem.LoadPack(salePack);
                salePackItem.listObject = listObject;
                salePackItem.onClick += this.OnBuySaleClick;
                this.salePackItems.Add(salePackItem);
            }
        }
        // Set even when no sale rows were added or server data never arrived, so a waiting Show
        // always proceeds from here.
        PackSelectMenu.isReady = true;
    }

    private void OnBuySaleClick(System.Collections.Hashtable salePack) {
        if (!PackSelectMenu.isShowing) {
            return;
        }
        Debug.Log("Buy Sale Pack " + salePack["id"].ToString());
        if (ServerData.ready) {
            Dictionary<string, DorberiaProduct> packs = ServerData.instance.GetLevelPacksForSale();
            // The sale pack's id is the key into the products for sale; if that key is absent, the
            // Dictionary indexer throws KeyNotFoundException.
            this.purchaser.PurchaseProduct(packs[salePack["id"].ToString()], true);
        }
        else {
            UVUtil.ShowAlert("Buy Pack", "Please connect to the internet to buy a pack", "Ok");
        }
    }

    private void OnLoadPack(LevelPack pack) {
        if (!PackSelectMenu.isShowing) {
            return;
        }
        if (!pack.IsLocked()) {
            this.Hide();
            LevelSelectMenu.GetInstance().Show(pack, 1);
        }
        else {
            // All three handlers are added on every locked-pack click and removed by
            // DismissTryBuyDelegates from whichever outcome fires.
            TryOrBuyMenu.GetInstance().onBuy += this.OnBuyPackClick;
            TryOrBuyMenu.GetInstance().onTry += this.OnTryPackClick;
            TryOrBuyMenu.GetInstance().onDismiss += this.OnDismissPackClick;
            // A price of zero or less gives an empty price label; for example, a price of 0.99
            // shows "$0.99".
            if (pack.GetPrice() > 0f) {
                TryOrBuyMenu.GetInstance().Show(pack, "$" + pack.GetPrice());
            }
            else {
                TryOrBuyMenu.GetInstance().Show(pack, string.Empty);
            }
        }
    }

    private void DismissTryBuyDelegates() {
        TryOrBuyMenu.GetInstance().onBuy -= this.OnBuyPackClick;
        TryOrBuyMenu.GetInstance().onTry -= this.OnTryPackClick;
        TryOrBuyMenu.GetInstance().onDismiss -= this.OnDismissPackClick;
    }

    private void OnBuyPackClick(LevelPack pack) {
        this.DismissTryBuyDelegates();
        if (ServerData.ready) {
            Dictionary<string, DorberiaProduct> packs = ServerData.instance.GetLevelPacksForSale();
            // Locked packs are bought by their bundleIdentifier, looked up in the same for-sale
            // dictionary used for sale packs.
            this.purchaser.PurchaseProduct(packs[pack.bundleIdentifier], true);
        }
        else {
            UVUtil.ShowAlert("Buy Pack", "Please connect to the internet to buy a pack", "Ok");
        }
    }

    private void OnTryPackClick(LevelPack pack) {
        this.DismissTryBuyDelegates();
        this.Hide();
        // Lets the player enter a locked pack at level 1 without buying it.
        LevelSelectMenu.GetInstance().Show(pack, 1);
    }

    private void OnDismissPackClick() {
        this.DismissTryBuyDelegates();
    }

    /// <summary>
    /// Refreshes every pack row and removes from the scroll list any sale row whose id now counts
    /// as purchased.
    /// </summary>
    private void UpdateItems() {
        foreach (LevelPackItem levelPackItem in this.levelPackItems) {
            levelPackItem.UpdateValues();
        }
        foreach (SalePackItem salePackItem in this.salePackItems) {
            if (Purchaser.GetInstance().HasPurchased(salePackItem.pack["id"].ToString())) {
                this.mapper.scrollList.RemoveItem(salePackItem.listObject, true);
            }
        }
    }

    private void OnPurchasePack(DorberiaProduct product) {
        this.UpdateItems();
    }

    private void OnPurchaseFailed() {
        Debug.LogWarning("Purchase Failed");
    }
}
