/*
 * Fills a store item with a product's hint count, description and formatted price, and sends
 * presses of its Button_HintsPack_01 to onClick along with that product.
 */
using UnityEngine;

public class HintStoreItem : MonoBehaviour {
	
	public System.Action<DorberiaProduct> onClick;
	
	private DorberiaProduct product;
	private ObjectMapper mapper;
	
	public void LoadProduct(DorberiaProduct product) {
		mapper = new ObjectMapper();
		mapper.MapAll(gameObject);
		if (product == null) {
			Debug.Log("null product");
		}
	 	this.product = product;
		UpdateValues();
	}
	
		
	void Click() {
		if (onClick != null) {
			onClick(product);
		}
	}
	
	public void UpdateValues() {
		// Produces, for example, "25 Hints", or "Unlimited Hints" when the count is 10000 or more.
		mapper.texts["Number_Hints"].Text = (product.getHints() < 10000 ? product.getHints()+"" : "Unlimited")+ " Hints";
		mapper.texts["Text_Description"].Text = product.getDescription();
		mapper.texts["Number_Price"].Text = product.formattedPrice;
		
		mapper.buttons["Button_HintsPack_01"].scriptWithMethodToInvoke = this;
		mapper.buttons["Button_HintsPack_01"].methodToInvoke = "Click";
		
	}
}
