/*
 * Wraps one store product, held as a Hashtable decoded from JSON, and reads its fields on demand,
 * converting numbers through UVUtil. Nothing is cached, so edits to the shared table show up at
 * once.
 */
using UnityEngine;
using System.Collections;

public class DorberiaProduct {
	
	public Hashtable product;

	public DorberiaProduct( Hashtable product ){
		this.product = product;
	}
	
	
	public string formattedPrice{
		get{
			return (string)product["formattedPrice"];
		}
		set{
			product["formattedPrice"] = value;
		}
	}
	
	public string getPrice(){
		return UVUtil.ToDouble(product["price"]).ToString();
	}
	
	public string getDescription(){
		return product["text"].ToString();
	}
	
	public float getFloatPrice(){
		return (float)UVUtil.ToDouble(product["price"]);
	}
	
	public long getHints(){
		if( product.ContainsKey("hints") ){
			return UVUtil.ToLong(product["hints"]);
		}else{
			return 0;
		}
	}
	
	/// <summary>
	/// Returns null rather than an empty array when the "packs" key is absent, so callers must
	/// null-check. Each element is cast to string during the copy.
	/// </summary>
	public string[] getPackIds(){
		if( product.ContainsKey("packs") ){
			System.Collections.ArrayList packs = (System.Collections.ArrayList)product["packs"];
			
			string[] ret = new string[packs.Count];
			int count = 0;
			foreach( string id in packs ){
				ret[count++] = id;
			}
			return ret;
		}else{
			return null;
		}
	}
	
	public string getProductIdentifier(){
		return (string)product["id"];
	}
	
	public override string ToString ()
	{
		return "[DorberiaProduct] " + getProductIdentifier() + "    $" + getPrice() + "   " + getHints() + " Hints";
	}
	
}
