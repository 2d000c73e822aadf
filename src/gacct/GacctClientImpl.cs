/*
 * Platform clients that pass gacct requests to native functions. The Android client imports from
 * UnityPaymentKit, and the iOS client uses functions linked into the binary. Arrays go with
 * explicit counts. SendVerify turns a PurchaseContainer back into native form by putting its
 * single Meta in a one-element array beside its Contents. The Android client keeps the
 * PaymentAndroid binding only to register the current activity before setting the user agent; the
 * iOS client keeps nothing from its argument.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace brameren.gacct
{
    public abstract class AbstractGacctClient
    {
        public abstract void SetUserAgent(string userAgent);

        public abstract void SendAge(string url, string token, int year, int month, int day);

        public abstract void SendChargeLimit(string url, string token, string currency, double[] prices);

        public abstract void SendVerify(
            string url, 
            string token, 
            Payment.PurchaseContainer purchase, 
            Payment.Product[] products);

    }

    public class GacctAndroidClient : AbstractGacctClient
    {
        private const string LIBNAME = "UnityPaymentKit";

        /// <summary>
        /// Used only by SetUserAgent, for its activity registration.
        /// </summary>
        private Payment.PaymentAndroid payment;

        public GacctAndroidClient(Payment.PaymentAndroid payment)
        {
            this.payment = payment;
        }

        public override void SetUserAgent(string userAgent)
        {
            // Registers the activity before the native call, the same order PaymentAndroid.Init
            // uses.
            payment.SetCurrentActivity();
            GACCT_setUserAgent(userAgent);
        }

        public override void SendAge(string url, string token, int year, int month, int day)
        {
            GACCT_sendAge(url, token, year, month, day);
        }

        public override void SendChargeLimit(string url, string token, string currency, double[] prices)
        {
            // prices.Length is read here, so a null array throws before any native call, and an
            // empty array sends a count of 0.
            GACCT_sendChargeLimit(url, token, currency, prices, prices.Length);
        }

        public override void SendVerify(string url, string token, Payment.PurchaseContainer purchase, Payment.Product[] products)
        {
            // Meta goes in a one-element array so it reaches native code as a pointer to one
            // MetaPurchase. The purchase and product arrays each carry their own count: one
            // purchase and three products give purchaseCount 1 and productCount 3.
            GACCT_sendVerify(url, token, new Payment.MetaPurchase[]{purchase.Meta}, purchase.Contents, purchase.Contents.Length, products, products.Length);
        }

        [DllImport(LIBNAME)]
        private static extern void GACCT_setUserAgent(string userAgent);

        [DllImport(LIBNAME)]
        private static extern void GACCT_sendAge(string url, string token, int year, int month, int day);

        [DllImport(LIBNAME)]
        private static extern void GACCT_sendChargeLimit(string url, string token, string currency, double[] prices, int count);

        /// <summary>
        /// Struct arrays are marshalled element by element using the layouts declared on
        /// MetaPurchase, Purchase and Product, so those layouts must match the native definitions.
        /// </summary>
        [DllImport(LIBNAME)]
        private static extern void GACCT_sendVerify(
            string url, string token,
            Payment.MetaPurchase[] meta, Payment.Purchase[] purchases, int purchaseCount,
            Payment.Product[] products, int productCount);
    }

    public class GacctIOSClient : AbstractGacctClient
    {
        private const string LIBNAME = "__Internal";

        public GacctIOSClient(Payment.PaymentIOS payment)
        {
        }

        public override void SetUserAgent(string userAgent)
        {
            GACCT_setUserAgent(userAgent);
        }

        public override void SendAge(string url, string token, int year, int month, int day)
        {
            GACCT_sendAge(url, token, year, month, day);
        }

        public override void SendChargeLimit(string url, string token, string currency, double[] prices)
        {
            GACCT_sendChargeLimit(url, token, currency, prices, prices.Length);
        }

        public override void SendVerify(string url, string token, Payment.PurchaseContainer purchase, Payment.Product[] products)
        {
            // Packs its arguments the same way as the Android client, including the one-element
            // Meta array.
            GACCT_sendVerify(url, token, new Payment.MetaPurchase[]{purchase.Meta}, purchase.Contents, purchase.Contents.Length, products, products.Length);
        }

        [DllImport(LIBNAME)]
        private static extern void GACCT_setUserAgent(string userAgent);

        [DllImport(LIBNAME)]
        private static extern void GACCT_sendAge(string url, string token, int year, int month, int day);

        [DllImport(LIBNAME)]
        private static extern void GACCT_sendChargeLimit(string url, string token, string currency, double[] prices, int count);

        [DllImport(LIBNAME)]
        private static extern void GACCT_sendVerify(
            string url, string token,
            Payment.MetaPurchase[] meta, Payment.Purchase[] purchases, int purchaseCount,
            Payment.Product[] products, int productCount);
    }
}
