// Stand-in for the Soomla.Store billing plug-in (a billing service, not rebuilt): the catalogue
// comes from IStoreAssets; Initialize reports the store initialized, billing supported and the
// restore finished. It answers unpaid: balances are 0 and BuyItem is cancelled a frame later, as a
// viewer closing the purchase would. Only a test's own call to GiveItem records a purchase; a test
// may set SoomlaStore.SimulateUnexpectedError to have Initialize report an error instead.
using System;
using System.Collections.Generic;

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
	}

	public class VirtualCategory
	{
		public string Name;
		public List<string> GoodItemIds;

		public VirtualCategory(string name, List<string> goodItemIds)
		{
			Name = name;
			GoodItemIds = goodItemIds;
		}
	}

	public abstract class PurchaseType
	{
	}

	public class PurchaseWithMarket : PurchaseType
	{
		public string ProductId;
		public double Price;

		public PurchaseWithMarket(string productId, double price)
		{
			ProductId = productId;
			Price = price;
		}
	}

	public abstract class VirtualItem
	{
		public string Name;
		public string Description;
		public string ID;

		protected VirtualItem(string name, string description, string itemId)
		{
			Name = name;
			Description = description;
			ID = itemId;
		}
	}

	public class VirtualCurrency
	{
	}

	public abstract class PurchasableVirtualItem : VirtualItem
	{
		public PurchaseType PurchaseType;

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId)
		{
			PurchaseType = purchaseType;
		}

		public int GetBalance()
		{
			return StoreInventory.GetItemBalance(ID);
		}
	}

	public class VirtualCurrencyPack
	{
	}

	public class VirtualGood : PurchasableVirtualItem
	{
		public VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType)
		{
		}
	}

	public class LifetimeVG : VirtualGood
	{
		public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType)
		{
		}
	}

	public static class StoreEvents
	{
		public static event Action OnSoomlaStoreInitialized;
		public static event Action OnBillingSupported;
		public static event Action OnBillingNotSupported;
		public static event Action<bool> OnRestoreTransactionsFinished;
		public static event Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
		public static event Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
		public static event Action<string> OnUnexpectedErrorInStore;

		internal static void Initialized()
		{
			OnSoomlaStoreInitialized?.Invoke();
			OnBillingSupported?.Invoke();
			OnRestoreTransactionsFinished?.Invoke(true);
		}

		internal static void PurchaseCancelled(PurchasableVirtualItem item)
		{
			OnMarketPurchaseCancelled?.Invoke(item);
		}

		internal static void Purchased(PurchasableVirtualItem item)
		{
			OnMarketPurchase?.Invoke(item, string.Empty, new Dictionary<string, string>());
		}

		internal static void UnexpectedError(string message)
		{
			OnUnexpectedErrorInStore?.Invoke(message);
		}
	}

	public static class SoomlaStore
	{
		internal static IStoreAssets assets;
		internal static Queue<Action> pending = new Queue<Action>();

		/// <summary>Test-facing: Initialize reports an unexpected error while this is set.</summary>
		public static bool SimulateUnexpectedError;

		public static void Initialize(IStoreAssets storeAssets)
		{
			assets = storeAssets;
			pending.Clear();
			new UnityEngine.GameObject("StoreEvents").AddComponent<StoreEventsPump>();
			if (SimulateUnexpectedError)
			{
				StoreEvents.UnexpectedError("The store could not start");
				return;
			}
			StoreEvents.Initialized();
		}
	}

	/// <summary>Raises the store's answers on the main thread a frame later, as the real plug-in does.</summary>
	public class StoreEventsPump : UnityEngine.MonoBehaviour
	{
		void Update()
		{
			while (SoomlaStore.pending.Count > 0)
			{
				SoomlaStore.pending.Dequeue()();
			}
		}
	}

	public static class StoreInventory
	{
		static Dictionary<string, int> balances = new Dictionary<string, int>();

		public static int GetItemBalance(string itemId)
		{
			int balance;
			return balances.TryGetValue(itemId, out balance) ? balance : 0;
		}

		/// <summary>The viewer cancels every purchase: the stand-in answers unpaid.</summary>
		public static void BuyItem(string itemId)
		{
			PurchasableVirtualItem item = Find(itemId);
			if (item == null)
			{
				StoreEvents.UnexpectedError("Unknown item " + itemId);
				return;
			}
			SoomlaStore.pending.Enqueue(() => StoreEvents.PurchaseCancelled(item));
		}

		/// <summary>A test's own call: records a purchase of the item and reports it.</summary>
		public static void GiveItem(string itemId, int amount)
		{
			balances[itemId] = GetItemBalance(itemId) + amount;
			PurchasableVirtualItem item = Find(itemId);
			if (item != null)
			{
				StoreEvents.Purchased(item);
			}
		}

		static PurchasableVirtualItem Find(string itemId)
		{
			if (SoomlaStore.assets != null)
			{
				foreach (VirtualGood good in SoomlaStore.assets.GetGoods())
				{
					if (good.ID == itemId)
					{
						return good;
					}
				}
			}
			return null;
		}
	}
}
