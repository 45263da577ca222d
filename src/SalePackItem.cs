/*
 * One sale-pack row in a scroll list, filled from a Hashtable read by the keys "id", "name",
 * "bottomText" and "price". LoadPack maps the row's children and fills its texts. While server
 * data is not ready, the price shows just "$" and UpdateValues subscribes itself to
 * ServerData.onReceiveSettings to run again; it unsubscribes once data is ready or the row is
 * destroyed.
 */
using System;
using System.Collections;
using UnityEngine;

public class SalePackItem : MonoBehaviour {
    public Action<Hashtable> onClick;
    public Hashtable pack;
    private ObjectMapper mapper;
    private string hash;
    public string saleId;
    public IUIListObject listObject;

    public void LoadPack(Hashtable pack) {
        this.mapper = new ObjectMapper();
        this.mapper.MapAll(base.gameObject);
        if (pack == null) {
            Debug.Log("null pack");
        }
        this.pack = pack;
        this.saleId = pack["id"].ToString();
        this.UpdateValues();
    }

    private void OnDestroy() {
        ServerData.onReceiveSettings -= this.UpdateValues;
    }

    /// <summary>
    /// Wired in UpdateValues as the target of the row's "Button"; passes the whole pack table to
    /// onClick.
    /// </summary>
    private void Click() {
        if (this.onClick != null) {
            this.onClick(this.pack);
        }
    }

    public void UpdateValues() {
        this.mapper.texts["Text_PackName"].Text = this.pack["name"].ToString();
        // An empty "bottomText" value clears the description text.
        if (string.IsNullOrEmpty(this.pack["bottomText"].ToString())) {
            this.mapper.texts["Text_PackDescription"].Text = string.Empty;
        }
        else {
            this.mapper.texts["Text_PackDescription"].Text = this.pack["bottomText"].ToString();
        }
        this.mapper.buttons["Button"].scriptWithMethodToInvoke = this;
        this.mapper.buttons["Button"].methodToInvoke = "Click";
        if (ServerData.ready) {
            // Unsubscribing here ends the retry once data has arrived; removing a handler that is
            // not subscribed has no effect.
            ServerData.onReceiveSettings -= this.UpdateValues;
            this.mapper.texts["Number_Levels"].Text = "$" + this.pack["price"].ToString();
        }
        else {
            this.mapper.texts["Number_Levels"].Text = "$";
            ServerData.onReceiveSettings += this.UpdateValues;
        }
    }
}
