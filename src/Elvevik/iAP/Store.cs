/*
 * Provides the abstract base for in-app purchase backends as a MonoBehaviour that keeps one
 * scene-surviving instance, the product catalogue and a capped event log. A subclass implements
 * the platform calls and reports back through the protected helpers, which stamp timing data onto
 * transactions and raise the public Action callbacks. The catalogue flow is RequestProductList,
 * then the subclass's QueryProductList, then ProductListReceived, which merges store details,
 * drops unknown products and sets the flag that Ready depends on. Durations are measured from
 * m_purchaseTimestamp, which the subclass sets when a purchase starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.ComponentModel;


namespace Elvevik.iAP
{
	public abstract class Store : MonoBehaviour
	{
		/// <summary>
		/// Set by the first Store whose Awake runs; any later Store destroys itself.
		/// </summary>
		private static Store m_instance = null;
		
		protected bool m_isInitialised;
		protected List<Product> m_products;
		protected string m_lastError;

		private List<string> m_log;

		/// <summary>
		/// Start time of the current purchase; every Duration below is UtcNow minus this, so
		/// consume timings also count from the last purchase start.
		/// </summary>
		protected DateTime m_purchaseTimestamp;
		/// <summary>
		/// Set when the application pauses; OnApplicationPause does not clear it on resume.
		/// </summary>
		protected bool m_paused;

		public Action<List<Product>> OnProductListRequestSuccess;
		public Action<string> OnProductListRequestFailed;

		public Action<Transaction> OnPurchaseSuccessful;
		public Action<string> OnPurchaseFailed;
		public Action<string> OnPurchaseCancelled;

		public Action<Transaction> OnConsumeSuccess;
		public Action<string> OnConsumeFailed;

		public Action OnRestorePurchasesSuccess;
		public Action OnRestorePurchasesFailed;

		public Action<Transaction> OnTransactionFinished;
		
		public static Store Instance
		{
			//If we call tracker.Instance, and it doesn't exist in the scene, automagically add one for them.
			//Tracker.FindObjectOfType may cause a run over the scene..
			get
			{
				// With no store yet, a StoreDummy is created on a new GameObject; AddComponent
				// runs its Awake at once, which registers it as m_instance so later calls return
				// that object.
				if (m_instance == null)
				{
					//Just add the dummy store for now..
					GameObject g = new GameObject("_StoreManager");
					return g.AddComponent<StoreDummy>();
				}

				//Otherwise, return the existing store manager.
				return m_instance;
			}
		}

		public bool IsInitalised
		{
			get{ return m_isInitialised;}
		}

		public bool Ready
		{
			// All three must hold; with StoreDummy, CanMakePayments is always false, so Ready
			// stays false there.
			get { return m_isInitialised && CanMakePayments && !IsBusy;}
		}
		
		public string LastError
		{
			get{ return m_lastError;}
		}
		
		public List<Product> Products
		{
			get{ return m_products;}
			set{ m_products = value;}
		}

		void Awake()
		{
			//One tracker allowed in a scene..
			if (m_instance == null)
			{
				// Only the first instance creates the log, survives scene loads and runs the
				// subclass's Init.
				m_instance = this;
				m_log = new List<string>();
				DontDestroyOnLoad(gameObject);
				m_instance.Init();
			}
			else
			{
				// Destroys the whole GameObject, not just this component, keeping one store per
				// scene.
				Destroy(gameObject);
			}
		}

		void OnApplicationPause(bool paused)
		{
			if(paused)
				m_paused = true;
		}

		public abstract bool IsBusy{ get; }

		public abstract bool CanMakePayments{ get; }

		public abstract void Init();

		protected abstract void QueryProductList(List<Product> products);

		public void RequestProductList()
		{
			QueryProductList(m_products);
		}

		public void RequestProductList(List<Product> products)
		{
			// Copies the caller's list so removals made by ProductListReceived do not touch it;
			// the Product objects themselves are shared.
			m_products = new List<Product>(products);
			QueryProductList(m_products);
		}

		public abstract bool PurchaseProduct(Product product, int quantity);

		public List<string> Log {get{return m_log;}}

		protected void LogEvent(string text)
		{
			// Keeps at most 100 entries: at 100 the oldest is dropped before the new one is added.
			if(m_log.Count >= 100)
				m_log.RemoveAt(0);

			m_log.Add(text);
			Debug.Log("STORE - " + text);

		}

		protected void ProductListReceived(List<Product> receivedProducts)
		{
			// Works on a copy so matched products can be crossed off while m_products stays intact
			// until the removal pass.
			List<Product> unmatchedProducts = new List<Product>();
			unmatchedProducts.AddRange(m_products);
			
			//Add product information that we couldn't get from the xml file.
			foreach(Product info in receivedProducts)
			{
				var def = info;
				//Find the correct product using LINQ. 
				Product found = unmatchedProducts.FirstOrDefault(f => f.ProductIdentifier.Equals(def.ProductIdentifier, StringComparison.CurrentCultureIgnoreCase));
				if(found != null)
				{
					//Then, add that information onto it.
					found.Title = def.Title;
					// NonConsumable is not copied, so it keeps the local definition's value.
					found.Description = def.Description;
					found.Price = def.Price;
					found.CurrencySymbol = def.CurrencySymbol;
					found.CurrencyCode = def.CurrencyCode;
					found.FormattedPrice = def.FormattedPrice;
					unmatchedProducts.Remove(found);
				}
			}
			
			// Example: m_products holds A, B and C and the store returns a and B; A and B get
			// store details, C is logged, removed, and " C" is appended to m_lastError (a null
			// m_lastError concatenates as empty).
			if(unmatchedProducts.Count > 0)
			{
				foreach(Product rem in unmatchedProducts)
				{					
					LogEvent("Product not found, removing : " + rem.ToString());
					m_lastError += " " + rem.ProductIdentifier;
					m_products.Remove(rem);
				}
			}

			// Set even when every product was removed.
			m_isInitialised = true;
			
			if(OnProductListRequestSuccess != null)
				OnProductListRequestSuccess(m_products);
		}

		protected void ProductListRequestFailed(string error)
		{
			m_products.Clear();

			if(OnProductListRequestFailed != null)
				OnProductListRequestFailed(error);
		}
		
		protected void PurchaseSuccessful(Transaction transaction)
		{
			transaction.Duration = DateTime.UtcNow - m_purchaseTimestamp;
			transaction.Paused = m_paused;

			if(OnTransactionFinished != null)
				OnTransactionFinished(transaction);
		}

		protected void PurchaseFailed(string error)
		{
			// Failure and cancellation build a fresh Transaction whose Result tells them apart;
			// the error text is not passed to the callback.
			Transaction transaction = new Transaction();
			transaction.Result = TransactionResult.Failed;
			transaction.Duration = DateTime.UtcNow - m_purchaseTimestamp;
			transaction.Paused = m_paused;
			
			if(OnTransactionFinished != null)
				OnTransactionFinished(transaction);
		}
		
		protected void PurchaseCancelled(string error)
		{
			Transaction transaction = new Transaction();
			transaction.Result = TransactionResult.Cancelled;
			transaction.Duration = DateTime.UtcNow - m_purchaseTimestamp;
			transaction.Paused = m_paused;
			
			if(OnTransactionFinished != null)
				OnTransactionFinished(transaction);
		}

		public abstract void ConsumeProduct(Product product, Transaction transaction);

		protected void ConsumeSuccess(Transaction transaction)
		{
			transaction.Duration = DateTime.UtcNow - m_purchaseTimestamp;
			transaction.Paused = m_paused;

			if(OnConsumeSuccess != null)
				OnConsumeSuccess(transaction);
		}
		
		protected void ConsumeFailed(string error)
		{
			if(OnConsumeFailed != null)
				OnConsumeFailed(error);
		}

		public abstract void ConsumeProducts(List<Product> products);

		public abstract void RestoreCompletedTransactions();

		protected void RestoreSuccess()
		{
			if(OnRestorePurchasesSuccess != null)
				OnRestorePurchasesSuccess();
		}
		
		protected void RestoreFailed()
		{
			if(OnRestorePurchasesFailed != null)
				OnRestorePurchasesFailed();
		}
		
		public Product GetProduct(string productid)
		{
			if(m_products != null)
				return m_products.Find(p => p.ProductIdentifier.Equals(productid, StringComparison.CurrentCultureIgnoreCase));
			
			return null;
		}
		
		public Product ConvertToBaseProduct<P>(P p) where P : Product
		{
			return p;
		}

		public bool HasPurchasedProduct(string productIdentifier) {
			return false;
		}

		public List<Product> ConvertToBaseProducts<P>(List<P> products) where P : Product
		{
			return products.ConvertAll<Product>(ConvertToBaseProduct<P>);
		}

		public P ConvertToDerivedProduct<P>(Product p) where P : Product
		{
			// Uses as, so a product that is not of type P becomes null rather than throwing.
			return p as P;
		}

		public List<P> ConvertToDerivedProducts<P>(List<Product> products) where P : Product
		{
			return products.ConvertAll<P>(ConvertToDerivedProduct<P>);
		}
		
		/// <summary>
		/// Comparison for List.Sort giving ascending price: prices 3.99 and 0.99 return 1, placing
		/// the 0.99 product first.
		/// </summary>
		public static int ProductPriceSort<P>(P p1, P p2) where P : Product
		{
			if(p1.Price < p2.Price)
				return -1;
			if(p1.Price > p2.Price)
				return 1;
			
			return 0;
		}
		
		//Should really be called BestRestoreEverBoughtAProduct() or something, as only the Apple store actively checks this..
		public abstract bool HasEverBoughtAProduct();
		
		public abstract void FinishPendingTransactions();
	}
}
