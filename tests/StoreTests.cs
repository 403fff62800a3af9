/*
 * Buys a dummy product from the Store singleton and checks when its single transaction finishes.
 */
using System.Collections.Generic;
using Elvevik.iAP;
using UnityEngine;
using Xunit;

public class StoreTests : PlayerTest
{
    [Fact]
    public void DummyStorePurchaseFinishesAfterTwoSecondsOfFrames()
    {
        Product product = new Product { ProductIdentifier = "coins" };
        Store store = Store.Instance;
        store.RequestProductList(new List<Product> { product });
        List<Transaction> finished = new List<Transaction>();
        store.OnTransactionFinished += finished.Add;

        // The product registered as "coins" is found as "COINS", and the finished transaction
        // carries that same object.
        Assert.True(store.PurchaseProduct(store.GetProduct("COINS"), 1));
        // 19 frames of 0.1 make 1.9 s, short of two seconds; two more frames reach 2.1 s.
        Frames(19);
        Assert.Empty(finished);
        Frames(2);

        Assert.Single(finished);
        Assert.Equal(TransactionResult.Successful, finished[0].Result);
        Assert.Same(product, finished[0].PurchasedProduct);
        Assert.False(store.Ready);
        Assert.Same(store, Store.Instance);
    }
}
