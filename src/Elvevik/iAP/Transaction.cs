/*
 * Records one store operation's outcome: result, product, quantity, receipt, time since purchase
 * start and whether the app paused.
 */
using System;

namespace Elvevik.iAP
{
	public enum TransactionResult
	{
		Unfinished,
		Consumed,
		Fullfilled,
		Successful,
		Cancelled,
		Failed
	}

	public class Transaction
	{
		public TransactionResult Result;
		public Product PurchasedProduct;
		public int Quantity;
		public string Receipt;
		public TimeSpan Duration;
		public bool Paused;
		
		public string AttemptedPurchaseProductID;
	}
}
