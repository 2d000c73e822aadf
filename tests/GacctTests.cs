/*
 * Drives Client's age, charge-limit and verify requests through the host and compares the lines
 * the listener prints. The tests expect refused requests to come back as responses with
 * isError=True, a reason and status 400. They also expect the charge limit to follow the age most
 * recently sent, and a paid order to add its coins only on the first verify.
 */
using System;
using UnityEngine;
using Xunit;
using Example;
using brameren.Payment;
using brameren.gacct;

namespace Payment.Tests
{
    public class GacctTests : HostTest
    {
        private const string URL = "http://localhost/gacct";
        /// <summary>
        /// What Fields prints for a successful response meta: no error, null reasons, status 200.
        /// </summary>
        private const string OK = "isError=False reasons= statusCode=200";

        [Fact]
        public void RequestsAreRefusedWithTheReason()
        {
            Start(RuntimePlatform.Android);
            Client.SetUserAgent("");
            // With an empty user agent the request is expected to be refused before the token is
            // checked.
            Client.SendAge(URL, "token", 2000, 1);
            Client.SetUserAgent("test/1.0");
            Client.SendAge(URL, "", 2000, 1);
            // Month 13 is expected to be refused as an out-of-range birth date.
            Client.SendAge(URL, "token", 2000, 13);
            Assert.Equal(new[] { "OnAgeResponse: isError=True reasons=no user agent is set statusCode=400",
                "OnAgeResponse: isError=True reasons=token is empty statusCode=400",
                "OnAgeResponse: isError=True reasons=birth date is out of range statusCode=400" }, Take());
        }

        [Fact]
        public void ChargeLimitFollowsTheKeptAge()
        {
            Start(RuntimePlatform.Android);
            DateTime today = DateTime.Today;
            Client.SetUserAgent("test/1.0");
            // A birth date exactly 15 years before today; the expected limit then allows 5000 but
            // not 5001, while 20 years allows 50000.
            Client.SendAge(URL, "token", today.Year - 15, today.Month, today.Day);
            Client.SendChargeLimit(URL, "token", "JPY", new[] { 5000.0, 5001.0 });
            Client.SendAge(URL, "token", today.Year - 20, today.Month, today.Day);
            Client.SendChargeLimit(URL, "token", "JPY", new[] { 50000.0 });
            Assert.Equal(new[] { "OnAgeResponse: " + OK,
                "OnChargeLimitResponse: " + OK, "  price=5000 active=True", "  price=5001 active=False",
                "OnAgeResponse: " + OK,
                "OnChargeLimitResponse: " + OK, "  price=50000 active=True" }, Take());
        }

        [Fact]
        public void VerifyAddsTheCoinsOfIssuedOrdersOnce()
        {
            Start(RuntimePlatform.Android);
            Host.AddProduct("verify_a", "Gems", "Gems", 120, "JPY");
            PaymentKit.InitAndroid("key", false);
            Host.SetOutcome("paid");
            PaymentKit.StartPayment("verify_a");
            // Resets the outcome after buying, since the native side keeps its state from one test
            // to the next.
            Host.SetOutcome("unpaid");
            PurchaseContainer purchase = Listener.Purchase;
            Product[] products = { new Product { id = "verify_a", price = 120 } };
            Client.SetUserAgent("test/1.0");
            // Discards the setup and purchase lines so that only verify output is compared.
            Take();

            Client.SendVerify(URL, "token", purchase, products);
            // A 120 JPY product is expected to credit 120 paid coins, shown both as the added
            // amount and as the new balance.
            Assert.Equal(new[] { "OnVerifyResponse: " + OK + " CurrentFreeCoin=0 CurrentPaidCoin=120 AdditionalFreeCoin=0 AdditionalPaidCoin=120",
                "  orderId=" + purchase[0].orderId + " productId=verify_a data=" + purchase[0].data + " androidSignature=" }, Take());

            Client.SendVerify(URL, "token", purchase, products);
            Purchase forged = purchase[0];
            forged.orderId = "ORDER-NEVER";
            // Written back into Contents so that the third request carries an order id the store
            // never issued.
            purchase.Contents[0] = forged;
            Client.SendVerify(URL, "token", purchase, products);
            string refused = "OnVerifyResponse: isError=True reasons=no purchase could be verified statusCode=400";
            // Only the prefix up to the status code is compared; exactly two lines are still
            // required, one per refused request.
            Assert.Equal(new[] { refused, refused }, Array.ConvertAll(Take(), line => line.Substring(0, refused.Length)));
        }

        [Fact]
        public void IOSRequestsRunThroughGacctIOSClient()
        {
            Start(RuntimePlatform.IPhonePlayer);
            Client.SetUserAgent("test/1.0");
            // Sent before any age in this test, so it is expected to be refused with "no age is
            // kept".
            Client.SendChargeLimit(URL, "token", "JPY", new[] { 100.0 });
            Client.SendAge(URL, "token", DateTime.Today.Year - 17, 1);
            Client.SendChargeLimit(URL, "token", "JPY", new[] { 10000.0, 10001.0 });
            // Checks that the observer chose the iOS gacct client for the iPhone platform.
            Assert.IsType<GacctIOSClient>(PaymentObserver.gacct);
            Assert.Equal(new[] { "OnChargeLimitResponse: isError=True reasons=no age is kept statusCode=400",
                "OnAgeResponse: " + OK,
                "OnChargeLimitResponse: " + OK, "  price=10000 active=True", "  price=10001 active=False" }, Take());
        }
    }
}
