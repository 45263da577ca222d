/*
 * Binds one hint product to a numbered store button. It shows the product's hint count and price,
 * and passes the product to onClick when the button is pressed.
 */
using UnityEngine;

public class HintPurchaseButton : MonoBehaviour {
	
	public System.Action<DorberiaProduct> onClick;
	
	private DorberiaProduct product;
	private ObjectMapper mapper;
	
	private int ord;
	
	public void LoadProduct(DorberiaProduct product, int ord) {
		mapper = new ObjectMapper();
		mapper.MapAll(gameObject);
		this.ord = ord;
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
		// Counts of 10000 or more are shown as unlimited; this is the same value
		// ServerData.GetHints returns for unlimited hints.
		if(product.getHints() < 10000)
			mapper.texts["Text_Left"].Text = product.getHints()+ " Hints";
		else
			mapper.texts["Text_Left"].Text =  "Unlimited Hints!";
		mapper.texts["Text_Right"].Text = "$"+product.getPrice();
		mapper.buttons["Button_HintsPack_0"+ord].scriptWithMethodToInvoke = this;
		mapper.buttons["Button_HintsPack_0"+ord].methodToInvoke = "Click";		
		
	}
}
