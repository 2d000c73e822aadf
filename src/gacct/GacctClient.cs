/*
 * Static facade that forwards gacct requests to the client PaymentObserver chose for the platform,
 * together with the response containers built from native pointers. Unlike PaymentKit it performs
 * no state check, so PaymentObserver must have awoken on iOS or Android first.
 */
using UnityEngine;

namespace brameren.gacct
{
    public static class Client
    {
        public static IGacctListener Listener { get; set; }

        public static void SetUserAgent(string userAgent)
        {
            Payment.PaymentObserver.gacct.SetUserAgent(userAgent);
        }

        /// <summary>
        /// Callers may omit day, which is then sent as 1.
        /// </summary>
        public static void SendAge(string url, string token, int year, int month, int day = 1)
        {
            Payment.PaymentObserver.gacct.SendAge(url, token, year, month, day);
        }

        public static void SendChargeLimit(string url, string token, string currency, double[] prices)
        {
            Payment.PaymentObserver.gacct.SendChargeLimit(url, token, currency, prices);
        }

        public static void SendVerify(string url, string token, Payment.PurchaseContainer purchase, Payment.Product[] products)
        {
            Payment.PaymentObserver.gacct.SendVerify(url, token, purchase, products);    
        }
    }

    public class AgeResponse : Payment.Allocator<MetaAge, Age>
    {
        public AgeResponse(System.IntPtr ptr) : base(ptr) { }
    }

    public class ChargeLimitResponse : Payment.Allocator<MetaChargeLimit, ChargeLimit>
    {
        public ChargeLimitResponse(System.IntPtr ptr) : base(ptr) { }
    }

    /// <summary>
    /// Verify responses reuse Payment.Purchase as their content entry, with MetaVerify as the meta
    /// block.
    /// </summary>
    public class VerifyResponse : Payment.Allocator<MetaVerify, Payment.Purchase>
    {
        public VerifyResponse(System.IntPtr ptr) : base(ptr) { }
    }
}
