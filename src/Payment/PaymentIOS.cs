/*
 * Binds the iOS payment calls to native functions linked into the app binary, which Unity selects
 * through the "__Internal" library name. Each override forwards its arguments unchanged to the
 * matching native function, and arrays go with an explicit count. Unlike the Android binding, Init
 * takes no key and has no activity step.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace brameren.Payment
{

    public class PaymentIOS: AbstractPayment
    {
        private const string LIBNAME = "__Internal";


        [DllImport(LIBNAME)]
        private static extern void PaymentKit_initIOS();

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


        /// <summary>
        /// Takes no arguments; PaymentKit.InitIOS calls it only after checkState confirms an iPhone
        /// player.
        /// </summary>
        public void Init()
        {
            PaymentKit_initIOS();
        }

        //////////////////////////////////////////////////////////////////////

        public override void SetEventListenerName(string name)
        {
                PaymentKit_setEventListenerName(name);
        }

        public override void RequestProductDetails(string[] productIds)
        {
                // Length is read here, so a null array throws before the native call, and an empty
                // array sends a count of 0.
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
