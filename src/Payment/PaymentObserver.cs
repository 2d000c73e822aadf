/*
 * Unity component that picks the platform payment binding and gacct client in Awake and relays
 * native callback messages to the registered listeners. Awake stores both objects in static
 * properties, so PaymentKit and gacct Client work only after an instance has awoken on iOS or
 * Android. On other platforms both stay null, and checkState reports the missing setup. The
 * GameObject's name is handed to the native side as the listener name. Handlers whose messages
 * carry data receive a hexadecimal pointer, which getIntPtr converts for the Allocator-based
 * containers.
 */
using UnityEngine;
using System;

namespace brameren.Payment
{
    using Gacct = brameren.gacct;

    public class PaymentObserver: MonoBehaviour
    {
        /// <summary>
        /// Assigned only in Awake; a later instance that awakens on iOS or Android replaces both
        /// objects.
        /// </summary>
        public static AbstractPayment payment { get; private set; }
        public static Gacct.AbstractGacctClient gacct { get; private set; }

        void Awake()
        {
            RuntimePlatform platform = Application.platform;
            switch(platform) {
                case RuntimePlatform.IPhonePlayer: {
                    PaymentIOS impl = new PaymentIOS();
                    payment = impl;
                    gacct = new Gacct.GacctIOSClient(impl);
                    break;
                }

                case RuntimePlatform.Android: {
                    PaymentAndroid impl = new PaymentAndroid();
                    payment = impl;
                    gacct = new Gacct.GacctAndroidClient(impl);
                    break;
                }

                default:
                    break;
            }

            // Skips platforms where no binding was created.
            if(payment != null) {
                payment.SetEventListenerName(gameObject.name);
            }
        }

        /// <summary>
        /// A null platform accepts any platform. Both failures log an error and return false
        /// instead of throwing.
        /// </summary>
        public static bool checkState(RuntimePlatform? platform = null)
        {
            if(payment == null) {
                Debug.LogError("PaymentKit: Still not be set up");
                return false;
            }

            if(platform.HasValue && Application.platform != platform.Value) {
                Debug.LogError(string.Format("PaymentKit: Invalid Runtime Player (Expect {0})", platform.Value));
                return false;
            }

            return true;
        }

        public static IntPtr getIntPtr(string ptr)
        {
            // Parses the message as base 16, so "1f40" becomes 0x1F40; Convert.ToInt64 with base
            // 16 also accepts a leading "0x".
            return new IntPtr(Convert.ToInt64(ptr, 16)); // 16: base number
        }

        // Function for AbstractPayment ////////////////////////////////////

        protected void __PaymentKit__OnSetupSucceeded(string message)
        {
            PaymentKit.EventListener.OnSetupSucceeded(message);
        }

        protected void __PaymentKit__OnSetupFailed(string message)
        {
            PaymentKit.EventListener.OnSetupFailed(message);
        }

        protected void __PaymentKit__OnQueryInventoryFailed(string message)
        {
            PaymentKit.EventListener.OnQueryInventoryFailed(message);
        }

        protected void __PaymentKit__OnUpdateProductDetails(string message)
        {
            // The container copies the data and frees the native buffer before the listener runs,
            // so the same message must not be parsed twice.
            ProductContainer products = new ProductContainer(getIntPtr(message));
            PaymentKit.EventListener.OnUpdateProductDetails(products);
        }

        protected void __PaymentKit__OnPurchaseFailed(string message)
        {
            PaymentKit.EventListener.OnPurchaseFailed(message);
        }

        protected void __PaymentKit__OnPurchaseCanceled(string message)
        {
            PaymentKit.EventListener.OnPurchaseCanceled(message);
        }

        protected void __PaymentKit__OnPurchaseAlreadyOwned(string message)
        {
            PaymentKit.EventListener.OnPurchaseAlreadyOwned(message);
        }

        protected void __PaymentKit__OnPurchaseDeferred(string productId)
        {
            PaymentKit.EventListener.OnPurchaseDeferred(productId);
        }

        protected void __PaymentKit__OnPurchaseFinished(string isSuccess)
        {
            // Any message other than exactly "success", including case variants, reports failure.
            PaymentKit.EventListener.OnPurchaseFinished(isSuccess == "success");
        }

        protected void __PaymentKit__OnPurchaseSucceeded(string message)
        {
            PurchaseContainer purchase = new PurchaseContainer(getIntPtr(message));
            PaymentKit.EventListener.OnPurchaseSucceeded(purchase);
        }

        // Function for GACCT ///////////////////////////////////////////////

        protected virtual void __GACCT__OnAgeResponse(string message)
        {
            // Same pointer-message pattern as the payment handlers, but delivered to the gacct
            // Client listener; these three handlers are virtual, so a subclass can override them.
            Gacct.AgeResponse response = new Gacct.AgeResponse(getIntPtr(message));
            Gacct.Client.Listener.OnAgeResponse(response);
        }

        protected virtual void __GACCT__OnChargeLimitResponse(string message)
        {
            Gacct.ChargeLimitResponse response = new Gacct.ChargeLimitResponse(getIntPtr(message));
            Gacct.Client.Listener.OnChargeLimitResponse(response);
        }

        protected virtual void __GACCT__OnVerifyResponse(string message)
        {
            Gacct.VerifyResponse response = new Gacct.VerifyResponse(getIntPtr(message));
            Gacct.Client.Listener.OnVerifyResponse(response);
        }

    } // PaymentObserver
}
