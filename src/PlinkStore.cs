/*
 * Declares the store catalogue that the store library reads through IStoreAssets. It has one
 * lifetime good, bought once through the market under product id "no_ad_purchase" and listed in a
 * single "General" category. There are no currencies or currency packs.
 */
using System.Collections.Generic;

using UnityEngine;

using Soomla.Store;
 
public class PlinkStore : Soomla.Store.IStoreAssets
{
	// Product Ids
	public const string PLINK_UNLOCK_ID = "no_ad_purchase";
	
	
	// Category
	public static VirtualCategory GENERAL_CATEGORY = new VirtualCategory (
		"General", new List<string>{PLINK_UNLOCK_ID}
	);
	
		
	// Products
	public static VirtualGood PLINK_UNLOCK_VIRTUAL_GOOD = new LifetimeVG (
		"Plink Unlock",
		"Unlock Plink and remove all ads.",
		PLINK_UNLOCK_ID,
		new PurchaseWithMarket(PLINK_UNLOCK_ID, 0.99)
	);
	
	
	/** IStoreAssets **/

	public int GetVersion() {
		return 1;
	}

	public VirtualCurrency[] GetCurrencies() {
		return new VirtualCurrency[]{};
	}

	public VirtualGood[] GetGoods() {
		// Each call builds a new array, but it holds the same static good object.
		return new VirtualGood[]{PLINK_UNLOCK_VIRTUAL_GOOD};
	}

	public VirtualCurrencyPack[] GetCurrencyPacks() {
		return new VirtualCurrencyPack[]{};
	}
	
	public VirtualCategory[] GetCategories() {
		return new VirtualCategory[]{GENERAL_CATEGORY};
	}
}
