/*
 * Runs the store flow of PaymentKit through Host: products and the payment outcome are set on the
 * native side, and the lines the listener prints are compared. The tests cover platform choice,
 * setup, product details, each way a purchase can end, and the resume of unfinished orders. Native
 * state carries over between tests, so each test uses its own product ids, and some reset the
 * outcome to "unpaid" or finish leftover orders.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using Example;
using brameren.Payment;
using brameren.gacct;

namespace Payment.Tests
{
    public class StoreTests : HostTest
    {
        [Fact]
        public void StartPicksThePlatformSideAndRefusesCallsElsewhere()
        {
            StringWriter log = new StringWriter();
            TextWriter error = Console.Error;
            // Standard error is captured because the refusals are expected as logged errors, not
            // as listener callbacks.
            Console.SetError(log);
            try {
                Start(RuntimePlatform.LinuxPlayer);
                PaymentKit.InitAndroid("key", false);
                Start(RuntimePlatform.Android);
                PaymentKit.InitIOS();
            } finally {
                // Restored in finally, so later tests write to the real stream even if a call
                // throws.
                Console.SetError(error);
            }
            Assert.Empty(Take());
            // Counts occurrences by splitting: text holding "PaymentKit:" twice splits into three
            // parts, giving 2.
            Assert.Equal(2, log.ToString().Split("PaymentKit:").Length - 1);
            // The refused InitIOS is expected to leave the Android side chosen at the Android
            // Start in place.
            Assert.IsType<PaymentAndroid>(PaymentObserver.payment);
            Assert.IsType<GacctAndroidClient>(PaymentObserver.gacct);
        }

        [Fact]
        public void SetupAnswersThroughTheObserver()
        {
            Start(RuntimePlatform.Android);
            PaymentKit.InitAndroid("key", false);
            // An empty public key or resource id is expected to end in OnSetupFailed.
            PaymentKit.InitAndroid("", false);
            PaymentKit.InitAndroidWithResourceId("res", true);
            PaymentKit.InitAndroidWithResourceId("", true);
            Assert.Equal(new[] { "OnSetupSucceeded: setup succeeded", "OnSetupFailed: public key is empty",
                "OnSetupSucceeded: setup succeeded", "OnSetupFailed: resource id is empty" }, Take());

            Start(RuntimePlatform.IPhonePlayer);
            PaymentKit.InitIOS();
            Assert.IsType<PaymentIOS>(PaymentObserver.payment);
            Assert.Equal(new[] { "OnSetupSucceeded: setup succeeded" }, Take());
        }

        [Fact]
        public void ProductDetailsListTheAskedProductsTheStoreHolds()
        {
            Start(RuntimePlatform.Android);
            Host.AddProduct("details_a", "Gems A", "A pile of gems", 120, "JPY");
            Host.AddProduct("details_b", "Gems B", "A sack of gems", 1.99, "USD");
            PaymentKit.InitAndroid("", false);
            PaymentKit.RequestProductDetails(new[] { "details_a" });
            // Index 1 because the failed setup prints its own line first.
            Assert.Equal("OnQueryInventoryFailed: store is not set up", Take()[1]);

            PaymentKit.InitAndroid("key", false);
            // The unknown id is expected to be left out, and details to follow the requested
            // order, details_b before details_a.
            PaymentKit.RequestProductDetails(new[] { "details_b", "unknown", "details_a" });
            Assert.Equal(new[] {
                "OnSetupSucceeded: setup succeeded",
                "OnUpdateProductDetails: iOSDoesAddPaymentTransaction=False",
                "  id=details_b localizedTitle=Gems B localizedDescription=A sack of gems localizedPrice=1.99 USD currency=USD price=1.99",
                "  id=details_a localizedTitle=Gems A localizedDescription=A pile of gems localizedPrice=120 JPY currency=JPY price=120" },
                Take());
        }
        [Fact]
        public void PurchaseEndsByTheStoresAnswer()
        {
            Start(RuntimePlatform.Android);
            Host.AddProduct("buy_a", "Gems", "Gems", 120, "JPY");
            PaymentKit.InitAndroid("key", false);
            Take();

            Host.SetOutcome("unpaid");
            PaymentKit.StartPayment("buy_a");
            PaymentKit.StartPayment("unknown");
            Host.SetOutcome("deferred");
            PaymentKit.StartPayment("buy_a");
            // Each ending, whether canceled, failed or deferred, is expected to be followed by
            // OnPurchaseFinished: False.
            Assert.Equal(new[] { "OnPurchaseCanceled: canceled by the user", "OnPurchaseFinished: False",
                "OnPurchaseFailed: unknown product", "OnPurchaseFinished: False",
                "OnPurchaseDeferred: buy_a", "OnPurchaseFinished: False" }, Take());

            Host.SetOutcome("paid");
            PaymentKit.StartPayment("buy_a");
            Purchase purchase = Listener.Purchase[0];
            Assert.Equal(1, Listener.Purchase.Length);
            Assert.Equal("buy_a", purchase.productId);
            // The order's data is expected to be JSON holding its order id and product id, and the
            // receipt to be "receipt " followed by that id.
            Assert.Equal("{\"orderId\":\"" + purchase.orderId + "\",\"productId\":\"buy_a\"}", purchase.data);
            Assert.Equal("receipt " + purchase.orderId, Listener.Purchase.Meta.iOSStoreReceipt);
            // Index 2 comes after the OnPurchaseSucceeded header and its single item line.
            Assert.Equal("OnPurchaseFinished: True", Take()[2]);

            // The paid order is not finished yet, so buying the same product again is expected to
            // report it as already owned.
            PaymentKit.StartPayment("buy_a");
            Host.SetOutcome("unpaid");
            Assert.Equal(new[] { "OnPurchaseAlreadyOwned: product has an unfinished order", "OnPurchaseFinished: False" }, Take());
        }

        [Fact]
        public void ResumeDeliversUnfinishedOrdersUntilFinished()
        {
            Start(RuntimePlatform.Android);
            Host.AddProduct("resume_a", "Gems", "Gems", 120, "JPY");
            Host.AddProduct("resume_b", "Gems", "Gems", 980, "JPY");
            PaymentKit.InitAndroid("key", false);
            PaymentKit.ResumePayment();
            // Finishes orders left behind by earlier tests; when resume delivers none, Purchase
            // may be null, so an empty array stands in.
            foreach(Purchase left in Listener.Purchase?.Contents ?? new Purchase[0]) {
                PaymentKit.FinishPaymentTransaction(left.orderId);
            }
            Host.SetOutcome("paid");
            PaymentKit.StartPayment("resume_a");
            string first = Listener.Purchase[0].orderId;
            PaymentKit.StartPayment("resume_b");
            string second = Listener.Purchase[0].orderId;
            Take();

            PaymentKit.ResumePayment();
            // Both unfinished orders are expected in the order they were bought, and the receipt
            // joins their ids with spaces.
            Assert.Equal(new[] { first, second }, Array.ConvertAll(Listener.Purchase.Contents, p => p.orderId));
            Assert.Equal("receipt " + first + " " + second, Listener.Purchase.Meta.iOSStoreReceipt);

            PaymentKit.FinishPaymentTransaction(first);
            // A finished order is expected to drop out of later resumes.
            PaymentKit.ResumePayment();
            Assert.Equal(new[] { second }, Array.ConvertAll(Listener.Purchase.Contents, p => p.orderId));
            PaymentKit.FinishPaymentTransaction(second);
            Take();
            PaymentKit.ResumePayment();
            // With no unfinished order left, resume is expected to print nothing at all.
            Assert.Empty(Take());

            // Once its earlier order is finished, the same product can be bought again.
            PaymentKit.StartPayment("resume_a");
            Host.SetOutcome("unpaid");
            Assert.Equal("OnPurchaseFinished: True", Take()[2]);
        }

        [Fact]
        public void IOSStoreRunsThroughPaymentIOS()
        {
            Start(RuntimePlatform.IPhonePlayer);
            Host.AddProduct("ios_a", "Gems", "Gems", 120, "JPY");
            PaymentKit.InitIOS();
            PaymentKit.RequestProductDetails(new[] { "ios_a" });
            // No outcome is set in this test, and the purchase is expected to end canceled.
            PaymentKit.StartPayment("ios_a");
            Assert.Equal(new[] { "OnSetupSucceeded: setup succeeded",
                "OnUpdateProductDetails: iOSDoesAddPaymentTransaction=True",
                "  id=ios_a localizedTitle=Gems localizedDescription=Gems localizedPrice=120 JPY currency=JPY price=120",
                "OnPurchaseCanceled: canceled by the user", "OnPurchaseFinished: False" }, Take());
        }
    }
}
