/*
 * Hint store screen attached on first use to "Screen_Store". Start builds its list once: a row for
 * each hint product from ServerData, then rows for unpurchased sale packs under the same
 * locked-pack rule as the pack select screen. Row clicks go straight to the shared Purchaser, and
 * Back returns to the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Store : Menu {
    private static Store instance;
    private List<HintStoreItem> hintStoreItems;
    private Purchaser purchaser;

    public static Store GetInstance() {
        if (instance == null) {
            instance = MakeInstance();
        }
        return instance;
    }

    private static Store MakeInstance() {
        GameObject go = GameObject.Find("Screen_Store");
        if (go == null) {
            Debug.LogError("menu not found!");
            return null;
        }
        return go.AddComponent<Store>();
    }

    /// <summary>
    /// Because the list is built in Start, ServerData.instance must be set by the time the store
    /// first becomes active.
    /// </summary>
    private void Start() {
        this.purchaser = Purchaser.GetInstance();
        this.FillList();
    }

    private void Button_BackClick() {
        this.Hide();
        MainMenu.GetInstance().Show();
    }

    protected override void OnBack() {
        this.Button_BackClick();
    }

    private void FillList() {
        this.hintStoreItems = new List<HintStoreItem>();
        this.mapper.scrollList.ClearList(true);
        foreach (DorberiaProduct product in ServerData.instance.GetHintPacksForSale()) {
            // Products whose identifier contains "hintpack4" get no row.
            if (product.getProductIdentifier().Contains("hintpack4")) {
                continue;
            }
            IUIListObject listObject = this.mapper.scrollList.CreateItem((GameObject)UnityEngine.Resources.Load("MenuItems/Button_HintsPack_01"));
            GameObject go = listObject.gameObject;
            HintStoreItem hintStoreItem = go.AddComponent<HintStoreItem>();
            hintStoreItem.LoadProduct(product);
            hintStoreItem.onClick += this.OnPurchaseHintPack;
            this.hintStoreItems.Add(hintStoreItem);
        }
        if (ServerData.GetInstance().GetSalePacks() != null) {
            foreach (Hashtable salePack in ServerData.GetInstance().GetSalePacks().Values) {
                if (Purchaser.GetInstance().HasPurchased(salePack["id"].ToString())) {
                    continue;
                }
                bool locked = false;
                // Rows are added only while some level pack is locked; when none is, the loop over
                // sale packs stops before adding any rows.
                foreach (LevelPack levelPack in PackManager.GetInstance().levelPacks) {
                    if (levelPack.IsLocked()) {
                        locked = true;
                        break;
                    }
                }
                if (!locked) {
                    break;
                }
                IUIListObject listObject = this.mapper.scrollList.CreateItem((GameObject)UnityEngine.Resources.Load("MenuItems/Button_Pack_Sale"));
                GameObject go = listObject.gameObject;
                SalePackItem salePackItem = go.AddComponent<SalePackItem>();
                salePackItem.LoadPack(salePack);
                salePackItem.listObject = listObject;
                salePackItem.onClick += this.OnBuySaleClick;
            }
        }
    }

    private void OnPurchaseHintPack(DorberiaProduct product) {
        Debug.LogWarning("Handle Purchase " + product.getProductIdentifier());
        // Hint purchases go through without checking ServerData.ready, unlike sale packs below.
        this.purchaser.PurchaseProduct(product, true);
    }

    private void OnBuySaleClick(Hashtable salePack) {
        Debug.Log("Buy Sale Pack " + salePack["id"].ToString());
        if (ServerData.ready) {
            Dictionary<string, DorberiaProduct> packs = ServerData.instance.GetLevelPacksForSale();
            // The sale pack id must be a key in the level packs for sale; a missing key makes the
            // Dictionary indexer throw.
            this.purchaser.PurchaseProduct(packs[salePack["id"].ToString()], true);
        }
        else {
            UVUtil.ShowAlert("Buy Pack", "Please connect to the internet to buy a pack", "Ok");
        }
    }
}
