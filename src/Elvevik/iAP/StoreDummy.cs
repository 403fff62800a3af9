/*
 * Simulates a store without a platform backend: the product query echoes the requested list back,
 * purchases succeed after a two-second countdown run by Update, and consumption succeeds at once
 * for any non-null product. Restore is imitated by buying the first catalogue product and
 * reporting restore success when that fake purchase completes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Elvevik.iAP
{
	public class StoreDummy : Store
	{
		Product m_purching;
		float m_timer;

		bool m_isBusy;

		bool m_isRestoring;
		
		void Update()
		{
			// m_purching is non-null only while a fake purchase is pending; Time.deltaTime counts
			// the 2.0 seconds down per frame, so the result arrives on the first frame after the
			// timer drops below zero.
			if(m_purching != null)
			{
				m_timer -= Time.deltaTime;
				
				if(m_timer < 0.0f)
				{
					Transaction trans = new Transaction();
					trans.PurchasedProduct= m_purching;
					trans.Quantity = 1;
					trans.Receipt = "receipt";
					trans.Result = TransactionResult.Successful;
					
					PurchaseSuccessful(trans);
					m_purching = null;
					m_isBusy = false;
					
					// m_isRestoring is cleared only when a handler is attached, so without one it
					// stays set for the next purchase completion.
					if(m_isRestoring)
					{
						if(OnRestorePurchasesSuccess != null)
						{
							m_isRestoring = false;
							OnRestorePurchasesSuccess();
						}
					}
				}
			}
		}

		public override bool IsBusy
		{
			get{ return m_isBusy;}
		}

		public override bool CanMakePayments
		{
			get{ return false;}
		}
	
		public override void Init()
		{
		}

		protected override void QueryProductList(List<Product> products)
		{
			// Every requested product comes back as received, so ProductListReceived keeps all of
			// them and copies their own fields onto themselves.
			List<Product> p = new List<Product>(products);
			LogEvent("QueryProductList");
			ProductListReceived(p);
		}

		public override bool PurchaseProduct(Product product, int quantity)
		{
			// The quantity argument is ignored, and a new call replaces any pending purchase and
			// restarts the timer.
			m_purchaseTimestamp = DateTime.UtcNow;
			LogEvent("PurchaseProduct " + product.ToString());
			m_isBusy = true;
			m_purching = product;
			m_timer = 2.0f;

			return true;
		}

		public override void RestoreCompletedTransactions()
		{
			//If we try and restore it here, it generally doesn't crash when an Alert or Purchase box is up.
			if(!m_isBusy && m_products.Count > 0)
			{
				// Runs only when idle with a non-empty catalogue; otherwise no restore callback
				// fires.
				m_isRestoring = true;
				PurchaseProduct(m_products[0], 1);
			}
		}

		public override void FinishPendingTransactions()
		{
			//Used by Apple only..
		}

		public override void ConsumeProduct(Product product, Transaction transaction)
		{
			LogEvent("ConsumeProduct " + (product != null ? product.ProductIdentifier : "null"));
			if(product != null)
			{
				// A null transaction gets a fake successful one so ConsumeSuccess always has a
				// Transaction to time and report.
				if(transaction == null)
				{
					//From the parent, a permenant product, fake a transaction for the consume event.
					transaction = new Transaction();
					transaction.PurchasedProduct= product;
					transaction.Quantity = 1;
					transaction.Receipt = "receipt";
					transaction.Result = TransactionResult.Successful;					
				}
					
				ConsumeSuccess(transaction);
			}
			else
			{
				ConsumeFailed("unknown product");
			}
		}

		public override void ConsumeProducts(List<Product> products)
		{
			foreach(Product p in products)
			{
				ConsumeProduct(p, null);
			}
		}

		public override bool HasEverBoughtAProduct()
		{
			return false;
		}
	}
}
