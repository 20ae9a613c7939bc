using System;
using System.Collections.Generic;
using Billing;
using UnityEngine;

/// <summary>
/// In-app purchases through the platform store. The products on sale (with the game currency
/// each one gives) come from the content data; purchases go to the store, and the store's
/// answers are passed on as events on the next frame. Paid purchases are sent to the content
/// server for receipt validation.
/// </summary>
[AddComponentMenu( "Syberio/Helpers/IAP Manager" )]
public class SyberioIAPManager : SyberioExplicitSingletonComponent<SyberioIAPManager>
{
	/// <summary>
	/// A product on sale. GameCurrencyTypes and GameCurrencyValues pair up by index (the type
	/// numbers are the game's currency enum values).
	/// </summary>
	[Serializable]
	public class Product
	{
		public string ProductId;
		public string Title;
		public string Description;
		public int[] GameCurrencyTypes;
		public int[] GameCurrencyValues;
		/// <summary>
		/// Price as the store shows it, e.g. "$0.99".
		/// </summary>
		public string Price;
		public int PriceInCents;
		public int DisplayOrder;
		public bool Hidden;
		public string LimitedTo = string.Empty;
	}

	[Serializable]
	public class ProductList
	{
		public List<Product> Products = new List<Product>();
	}

	/// <summary>
	/// Where the product list is read from (content package, file, and the Resources fallback).
	/// </summary>
	public string ProductListPackage = "Store";
	public string ProductListFile = "iapProducts.txt";
	public string ProductListResource = "Store/iapProducts";

	/// <summary>
	/// The app's key with the store.
	/// </summary>
	public string PublicKey;

	public bool DebugLogging = false;

	public event Action<string, string, string> OnPurchaseSuccessful;
	public event Action<string> OnPurchaseFailed;
	public event Action<string> OnPurchaseCancelled;
	public event Action<string> OnRestorePurchasesFailed;

	private ProductList productList;
	private bool storeConnected;
	private bool initialised;
	// Seconds of real time a store takes to answer a request.
	private const float AnswerDelay = 1f;
	private readonly Queue<KeyValuePair<float, Action>> pendingAnswers = new Queue<KeyValuePair<float, Action>>();

	private void Log( string message )
	{
		if ( DebugLogging )
		{
			Debug.Log( "SyberioIAPManager: " + message, this );
		}
	}

	public override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad( gameObject );
	}

	/// <summary>
	/// Products on sale; empty until Init has read the list.
	/// </summary>
	public ProductList IAPProductList
	{
		get
		{
			if ( productList == null )
			{
				productList = LoadProductList();
			}
			return productList;
		}
	}

	/// <summary>
	/// True once the store is connected and there is something to sell.
	/// </summary>
	public bool IAPAvailable
	{
		get { return storeConnected && IAPProductList.Products.Count > 0; }
	}

	/// <summary>
	/// Receipts can be validated once the content server client exists and is not busy syncing,
	/// and the player's stats (which hold the pending receipts and take the answers) are ready.
	/// </summary>
	public bool CanValidateReceipts
	{
		get { return SyberioCMSClient.InstanceExists && !SyberioCMSClient.Instance.IsBusy && BSPlayerStats.InstanceExists && BSPlayerStats.Instance.Initialized; }
	}

	private ProductList LoadProductList()
	{
		ProductList loaded = null;
		if ( SyberioCMSClient.InstanceExists )
		{
			try
			{
				loaded = SyberioCMSClient.Instance.GetCachedObject<ProductList>( ProductListPackage, ProductListFile, ProductListResource, SyberioUtils.IOSettings.Json );
			}
			catch ( Exception e )
			{
				Debug.LogWarning( "SyberioIAPManager: failed to read the product list: " + e.Message );
			}
		}

		if ( loaded == null )
		{
			loaded = new ProductList();
		}
		if ( loaded.Products == null )
		{
			loaded.Products = new List<Product>();
		}
		loaded.Products.RemoveAll( p => p == null || string.IsNullOrEmpty( p.ProductId ) );
		Log( "Product list has " + loaded.Products.Count + " products" );
		return loaded;
	}

	/// <summary>
	/// Reads the product list and connects to the store; does nothing when already done.
	/// </summary>
	public void Init()
	{
		if ( initialised )
		{
			return;
		}
		initialised = true;

		productList = LoadProductList();
		BillingService.Connect( PublicKey, OnStoreConnected );
	}

	private void OnStoreConnected( bool connected, string error )
	{
		storeConnected = connected;
		Log( connected ? "Store connected" : "Store connection failed: " + error );
		if ( !connected )
		{
			// Earlier purchases cannot be restored without the store.
			string message = string.IsNullOrEmpty( error ) ? "The store is not available." : error;
			QueueAnswer( delegate
			{
				if ( OnRestorePurchasesFailed != null )
				{
					OnRestorePurchasesFailed( message );
				}
			} );
		}
	}

	/// <summary>
	/// Forgets the product list and the store connection and starts again (e.g. after new
	/// content arrived): the store manager's Reset is the only caller, and nothing else would
	/// call Init again.
	/// </summary>
	public void Reset()
	{
		productList = null;
		storeConnected = false;
		initialised = false;
		BillingService.Disconnect();
		Init();
	}

	private Product FindProduct( string productId )
	{
		foreach ( Product product in IAPProductList.Products )
		{
			if ( product.ProductId == productId )
			{
				return product;
			}
		}
		return null;
	}

	/// <summary>
	/// Asks the store to sell productId. The answer arrives as OnPurchaseSuccessful (product id,
	/// purchase data, signature) or OnPurchaseFailed (error text).
	/// </summary>
	public void BuyProduct( string productId )
	{
		if ( !IAPAvailable || FindProduct( productId ) == null )
		{
			string message = IAPAvailable ? "Unknown product " + productId : "The store is not available.";
			QueueAnswer( delegate
			{
				if ( OnPurchaseFailed != null )
				{
					OnPurchaseFailed( message );
				}
			} );
			return;
		}

		Log( "Buying " + productId );
		BillingService.Purchase( productId, OnStorePurchasePaid, OnStorePurchaseFailed );
	}

	private void OnStorePurchasePaid( BillingPurchase purchase )
	{
		Log( "Purchase paid: " + purchase.ProductId + " order " + purchase.OrderId );
		QueueAnswer( delegate
		{
			if ( OnPurchaseSuccessful != null )
			{
				OnPurchaseSuccessful( purchase.ProductId, purchase.PurchaseData, purchase.Signature );
			}
			if ( CanValidateReceipts )
			{
				ValidatePurchase( purchase.PurchaseData, purchase.Signature );
			}
		} );
	}

	private void OnStorePurchaseFailed( string error )
	{
		Log( "Purchase failed: " + error );
		QueueAnswer( delegate
		{
			if ( OnPurchaseFailed != null )
			{
				OnPurchaseFailed( error );
			}
		} );
	}

	/// <summary>
	/// Sends a purchase receipt to the content server; the result goes to the server client's
	/// OnValidationComplete.
	/// </summary>
	public void ValidatePurchase( string purchaseData, string signature )
	{
		if ( string.IsNullOrEmpty( purchaseData ) || !SyberioCMSClient.InstanceExists )
		{
			return;
		}
		SyberioCMSClient.Instance.ValidateGooglePlaySignature( purchaseData, signature );
	}

	private void QueueAnswer( Action answer )
	{
		pendingAnswers.Enqueue( new KeyValuePair<float, Action>( Time.realtimeSinceStartup + AnswerDelay, answer ) );
	}

	/// <summary>
	/// Store answers are handed on after a short real-time wait, as a real store answers once it
	/// has been asked.
	/// </summary>
	private void Update()
	{
		while ( pendingAnswers.Count > 0 && pendingAnswers.Peek().Key <= Time.realtimeSinceStartup )
		{
			pendingAnswers.Dequeue().Value();
		}
	}
}
