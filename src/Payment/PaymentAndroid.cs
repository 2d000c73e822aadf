/*
 * Binds the Android payment calls to exported functions of the UnityPaymentKit native library
 * through P/Invoke. Each override passes its arguments unchanged to the matching native function.
 * Array arguments go with an explicit element count, because the array reaches native code as a
 * bare pointer. Both init paths call SetCurrentActivity before the native init, and
 * GacctAndroidClient reuses SetCurrentActivity the same way before setting its user agent.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace brameren.Payment
{
    public class PaymentAndroid : AbstractPayment
    {
        /// <summary>
        /// Shared by every import below; GacctAndroidClient imports from the same library name.
        /// </summary>
        private const string LIBNAME = "UnityPaymentKit";

        [DllImport(LIBNAME)]
        private static extern void PaymentKit_setCurrentActivity();

        [DllImport(LIBNAME)]
        private static extern void PaymentKit_initAndroid(string publicKey, bool useActivityController);
        [DllImport(LIBNAME)]
        private static extern void PaymentKit_initAndroidWithResourceId(string resourceId, bool useActivityController);

        [DllImport(LIBNAME)]
        private static extern void PaymentKit_setEventListenerName(string name);

        [DllImport(LIBNAME)]
        private static extern void PaymentKit_requestProductDetails(string[] productIds, int length);

        [DllImport(LIBNAME)]
        private static extern void PaymentKit_startPayment(string productId);

        [DllImport(LIBNAME)]
        private static extern void PaymentKit_resumePayment();

        [DllImport(LIBNAME)]
        private static extern void PaymentKit_finishedPaymentTransaction(string orderId);

        public void SetCurrentActivity()
        {
            PaymentKit_setCurrentActivity();
        }

        public void Init(string publicKey, bool useActivityController)
        {
            // Activity registration comes before the native init call; InitWithResourceId keeps
            // the same order.
            SetCurrentActivity();
            PaymentKit_initAndroid(publicKey, useActivityController);
        }

        public void InitWithResourceId(string resourceId, bool useActivityController)
        {
            SetCurrentActivity();
            PaymentKit_initAndroidWithResourceId(resourceId, useActivityController);
        }

        //////////////////////////////////////////////////////////////////////

        public override void SetEventListenerName(string name)
        {
            PaymentKit_setEventListenerName(name);
        }

        public override void RequestProductDetails(string[] productIds)
        {
            // Length is read here, so a null array throws NullReferenceException before any native
            // call, and an empty array sends a count of 0.
            PaymentKit_requestProductDetails(productIds, productIds.Length);
        }

        public override void StartPayment(string productId)
        {
            PaymentKit_startPayment(productId);
        }

        public override void ResumePayment()
        {
            PaymentKit_resumePayment();
        }

        public override void FinishedPaymentTransaction(string orderId)
        {
            PaymentKit_finishedPaymentTransaction(orderId);
        }
    }
}
