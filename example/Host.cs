// The host's part that Unity and the player would do: wake the observer on a GameObject and hand
// the native side the player's UnitySendMessage. Shared by the example and the tests.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using brameren.Payment;
using brameren.gacct;

namespace Example
{
    /// <summary>
    /// Every native call goes to the "__Internal" export when the application's platform is the
    /// iPhone player, and to the UnityPaymentKit library otherwise, so Android and any other
    /// platform take the library side.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Native code calls this through the function pointer it was given, passing the name of a
        /// GameObject, a method to look for on its components, and the message string for that
        /// method.
        /// </summary>
        public delegate void SendMessageFn(string gameObjectName, string methodName, string message);

        // Kept alive here, since the native side calls it long after it is handed over.
        private static readonly SendMessageFn unitySendMessage =
            (gameObjectName, methodName, message) => GameObject.Find(gameObjectName).SendMessage(methodName, message);

        /// <summary>
        /// Each import pair shares one entry point and differs only in where it is resolved: a
        /// loaded UnityPaymentKit library, or "__Internal", which resolves inside the running
        /// program's own image.
        /// </summary>
        [DllImport("UnityPaymentKit", EntryPoint = "PaymentKitStub_setSendMessage")]
        private static extern void AndroidSetSendMessage(SendMessageFn fn);
        [DllImport("__Internal", EntryPoint = "PaymentKitStub_setSendMessage")]
        private static extern void IOSSetSendMessage(SendMessageFn fn);

        /// <summary>
        /// Registers a product that the native store will then answer for; price travels as a
        /// double next to its currency code.
        /// </summary>
        [DllImport("UnityPaymentKit", EntryPoint = "PaymentKitStub_addProduct")]
        private static extern void AndroidAddProduct(string id, string title, string description, double price, string currency);
        [DllImport("__Internal", EntryPoint = "PaymentKitStub_addProduct")]
        private static extern void IOSAddProduct(string id, string title, string description, double price, string currency);

        /// <summary>
        /// Sets how the next payment ends on the native side; the tests pass "paid", "unpaid" and
        /// "deferred".
        /// </summary>
        [DllImport("UnityPaymentKit", EntryPoint = "PaymentKitStub_setOutcome")]
        private static extern void AndroidSetOutcome(string outcome);
        [DllImport("__Internal", EntryPoint = "PaymentKitStub_setOutcome")]
        private static extern void IOSSetOutcome(string outcome);

        /// <summary>
        /// Read again on every call, so it follows whatever platform Start set last.
        /// </summary>
        private static bool IOS => Application.platform == RuntimePlatform.IPhonePlayer;

        /// <summary>
        /// Order matters: the platform is set before anything native is called, so each call picks
        /// the matching library. The GameObject and its observer exist before the send-message
        /// callback is handed over, and one fresh listener is installed on both PaymentKit and
        /// Client. A second Start makes a new "PaymentKit" object, which replaces the earlier one
        /// in the name lookup that unitySendMessage uses.
        /// </summary>
        public static Listener Start(RuntimePlatform platform)
        {
            Application.platform = platform;
            // AddComponent runs the observer's Awake immediately.
            new GameObject("PaymentKit").AddComponent<PaymentObserver>();
            if(IOS) IOSSetSendMessage(unitySendMessage); else AndroidSetSendMessage(unitySendMessage);
            Listener listener = new Listener();
            PaymentKit.EventListener = listener;
            Client.Listener = listener;
            return listener;
        }

        public static void AddProduct(string id, string title, string description, double price, string currency)
        {
            if(IOS) IOSAddProduct(id, title, description, price, currency); else AndroidAddProduct(id, title, description, price, currency);
        }

        public static void SetOutcome(string outcome)
        {
            if(IOS) IOSSetOutcome(outcome); else AndroidSetOutcome(outcome);
        }
    }

    /// <summary>
    /// Prints each callback with its data, a line each, and keeps the last purchase.
    /// </summary>
    public class Listener : IPaymentListener, IGacctListener
    {
        public Action<string> Print = Console.WriteLine;

        public PurchaseContainer Purchase { get; private set; }

        /// <summary>
        /// Builds one line from an object's public fields by reflection. A field holding a
        /// non-primitive value type is expanded in place without its own name, and anything else
        /// prints as name=value, with null printing as nothing after '='. For example, a response
        /// whose reasons field is null prints as "isError=False reasons= statusCode=200".
        /// </summary>
        private static string Fields(object value)
        {
            return string.Join(" ", value.GetType().GetFields().Select(field => {
                object v = field.GetValue(value);
                return v is ValueType && !v.GetType().IsPrimitive ? Fields(v) : field.Name + "=" + v;
            }));
        }

        /// <summary>
        /// Prints a header line with the block's Meta fields, then one line per item in Contents,
        /// indented by two spaces, e.g. "OnUpdateProductDetails:
        /// iOSDoesAddPaymentTransaction=False" followed by "  id=details_b ...".
        /// </summary>
        private void PrintBlock<MetaData, ContentType>(string name, Allocator<MetaData, ContentType> block)
        {
            Print(name + ": " + Fields(block.Meta));
            foreach(ContentType item in block.Contents) Print("  " + Fields(item));
        }

        public void OnSetupSucceeded(string message) { Print("OnSetupSucceeded: " + message); }
        public void OnSetupFailed(string message) { Print("OnSetupFailed: " + message); }
        public void OnQueryInventoryFailed(string message) { Print("OnQueryInventoryFailed: " + message); }
        public void OnUpdateProductDetails(ProductContainer products) { PrintBlock("OnUpdateProductDetails", products); }
        public void OnPurchaseFailed(string message) { Print("OnPurchaseFailed: " + message); }
        public void OnPurchaseCanceled(string message) { Print("OnPurchaseCanceled: " + message); }
        public void OnPurchaseAlreadyOwned(string message) { Print("OnPurchaseAlreadyOwned: " + message); }
        public void OnPurchaseDeferred(string productId) { Print("OnPurchaseDeferred: " + productId); }
        public void OnPurchaseFinished(bool isSuccess) { Print("OnPurchaseFinished: " + isSuccess); }

        public void OnPurchaseSucceeded(PurchaseContainer purchase)
        {
            // Stored before printing, and replaced on every success; it stays null until the first
            // one.
            Purchase = purchase;
            PrintBlock("OnPurchaseSucceeded", purchase);
        }

        public void OnAgeResponse(AgeResponse response) { PrintBlock("OnAgeResponse", response); }
        public void OnChargeLimitResponse(ChargeLimitResponse response) { PrintBlock("OnChargeLimitResponse", response); }
        public void OnVerifyResponse(VerifyResponse response) { PrintBlock("OnVerifyResponse", response); }
    }
}
