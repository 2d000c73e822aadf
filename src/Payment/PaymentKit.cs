/*
 * Exposes the static payment entry points a game calls, plus the types that carry native results
 * back. Each entry point first checks PaymentObserver.checkState and then forwards to the platform
 * object that PaymentObserver created in Awake. The init calls also require the matching platform
 * before they cast to the concrete binding. Results arrive as pointers to native buffers that hold
 * a Header, one meta struct and a packed array of content structs. Allocator copies these into
 * managed values and then frees the native memory.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace brameren.Payment
{
    public static class PaymentKit
    {
        /// <summary>
        /// Receives every payment callback. PaymentObserver's handlers call it without a null
        /// check, so it must be assigned before the native side reports anything.
        /// </summary>
        public static IPaymentListener EventListener { get; set; }

        public static void InitIOS() {
            // Passing the platform makes checkState fail and log unless this is an iPhone player,
            // so the cast below only ever sees a PaymentIOS.
            if(PaymentObserver.checkState(RuntimePlatform.IPhonePlayer)) {
                ((PaymentIOS)PaymentObserver.payment).Init();
            }
        }

        public static void InitAndroid(string publicKey, bool useActivityController) {
            if(PaymentObserver.checkState(RuntimePlatform.Android)) {
                ((PaymentAndroid)PaymentObserver.payment).Init(publicKey, useActivityController);
            }
        }

        public static void InitAndroidWithResourceId(string resourceId, bool useActivityController) {
            // Same platform gate as InitAndroid, so the cast only runs when payment is a
            // PaymentAndroid.
            if(PaymentObserver.checkState(RuntimePlatform.Android)) {
                ((PaymentAndroid)PaymentObserver.payment).InitWithResourceId(resourceId, useActivityController);
            }
        }

        public static void RequestProductDetails(string[] productIds) {
            // No platform argument: these calls only need a payment object to exist, and they
            // dispatch through the abstract type.
            if(PaymentObserver.checkState()) {
                PaymentObserver.payment.RequestProductDetails(productIds);
            }
        }

        public static void ResumePayment() {
            if(PaymentObserver.checkState()) {
                PaymentObserver.payment.ResumePayment();
            }
        }

        public static void StartPayment(string productId) {
            if(PaymentObserver.checkState()) {
                PaymentObserver.payment.StartPayment(productId);
            }
        }

        public static void FinishPaymentTransaction(string orderId) {
            if(PaymentObserver.checkState()) {
                // Forwards to FinishedPaymentTransaction; the public name differs from the
                // abstract member's.
                PaymentObserver.payment.FinishedPaymentTransaction(orderId);
            }
        }

    } // class PaymentKit

    /// <summary>
    /// Wraps a native product-details buffer: Meta is its MetaProduct block and Contents holds its
    /// Product entries.
    /// </summary>
    public class ProductContainer : Allocator<MetaProduct, Product>
    {
        public ProductContainer(IntPtr ptr): base(ptr) { }
    }

    /// <summary>
    /// Wraps a native purchase buffer: Meta is its MetaPurchase block and Contents holds its
    /// Purchase entries.
    /// </summary>
    public class PurchaseContainer : Allocator<MetaPurchase, Purchase>
    {
        public PurchaseContainer(IntPtr ptr): base(ptr) { }
    }

    public abstract class AbstractPayment
    {
        /// Set the listener name used for callbacks, see IPaymentListener
        public abstract void SetEventListenerName(string name);

        /// Request information about the products available for purchase from market
        public abstract void RequestProductDetails(string[] productIds);

        /// Start purchase flow
        public abstract void StartPayment(string productId);

        /// Resume the last payment when occur any exception.
        public abstract void ResumePayment();

        /// Call when finish transaction successfully, To remove the original order from the Store Queue.
        public abstract void FinishedPaymentTransaction(string orderId);
    }

    /// <summary>
    /// Leading block of every native result buffer. headerSize and metaSize are byte counts to
    /// skip, contentSize is the stride between content entries and contentCount is their number.
    /// dataBlock points to an array of dataBlockCount pointers, which Allocator frees together with
    /// the array itself.
    /// </summary>
    public struct Header
    {
        public uint headerSize;
        public uint metaSize;
        public uint contentSize;
        public uint contentCount;
        public uint dataBlockCount;
        public IntPtr dataBlock;
    };

    /// <summary>
    /// Callbacks that PaymentObserver raises as native messages arrive. String arguments pass
    /// through as received, and the container arguments have already been copied out of native
    /// memory.
    /// </summary>
    public interface IPaymentListener
    {
        void OnSetupSucceeded(string message);

        void OnSetupFailed(string message);

        void OnQueryInventoryFailed(string message);

        void OnUpdateProductDetails(ProductContainer products);

        void OnPurchaseFailed(string message);

        void OnPurchaseCanceled(string message);

        void OnPurchaseAlreadyOwned(string message);

        void OnPurchaseSucceeded(PurchaseContainer purchase);

        void OnPurchaseDeferred(string productId);

        /// <summary>
        /// True only when the native message was exactly "success".
        /// </summary>
        void OnPurchaseFinished(bool isSuccess);
    }

    /// <summary>
    /// Content entry for product details. The string fields are read as pointers to ANSI C strings,
    /// so this layout must match the native struct field for field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    public struct Product
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string id;

        [MarshalAs(UnmanagedType.LPStr)]
        public string localizedTitle;

        [MarshalAs(UnmanagedType.LPStr)]
        public string localizedDescription;

        [MarshalAs(UnmanagedType.LPStr)]
        public string localizedPrice;

        [MarshalAs(UnmanagedType.LPStr)]
        public string currency;

        public double price;
    };

    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    public struct Purchase
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string orderId;

        [MarshalAs(UnmanagedType.LPStr)]
        public string productId;

        [MarshalAs(UnmanagedType.LPStr)]
        public string data;

        [MarshalAs(UnmanagedType.LPStr)]
        public string androidSignature;
    };

    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    public struct MetaPurchase
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string iOSStoreReceipt;

        [MarshalAs(UnmanagedType.Bool)]
        public bool iOSDeprecatedReceipt;
    };

    /// <summary>
    /// The constructor copies a native result buffer into managed Meta and Contents and then
    /// releases that native memory. Each pointer must therefore be wrapped exactly once and must
    /// not be used afterwards.
    /// </summary>
    public class Allocator<MetaData, ContentType>
    {
        public MetaData Meta { get; protected set; }

        public ContentType[] Contents { get; protected set; }

        /// <summary>
        /// Length and the indexer go straight to Contents; an out-of-range index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int Length { get { return Contents.Length; } }

        public ContentType this[int index] { get { return Contents[index]; } }

        public Allocator(IntPtr ptr)
        {
            IntPtr p = ptr;

            Header header = (Header)Marshal.PtrToStructure(p, typeof(Header));
            // Advances by the header's own byte counts, not by the managed struct sizes.
            p = p + (int)header.headerSize;

            Meta = (MetaData)Marshal.PtrToStructure(p, typeof(MetaData));
            p = p + (int)header.metaSize;

            Contents = new ContentType[header.contentCount];
            // Entries lie contentSize bytes apart: with contentSize 48, entry 2 starts 96 bytes
            // past the meta block. A contentCount of 0 gives an empty Contents array.
            for(int i=0, count=(int)header.contentCount; i < count; ++i) {
                IntPtr ptrContent = p + (int)header.contentSize * i;
                // PtrToStructure copies string fields into new managed strings, so Contents stays
                // valid after the frees below.
                Contents[i] = (ContentType)Marshal.PtrToStructure(ptrContent, typeof(ContentType));
            }

            for(int i=0, count=(int)header.dataBlockCount; i < count; ++i) {
                IntPtr ptrData = header.dataBlock + IntPtr.Size * i;
                // Each dataBlock slot holds its own allocation. These are freed first, then the
                // slot array, then the buffer itself, all with FreeHGlobal.
                Marshal.FreeHGlobal(Marshal.ReadIntPtr(ptrData));
            }
            
            Marshal.FreeHGlobal(header.dataBlock);
            Marshal.FreeHGlobal(ptr);
        }
    }

} // namespace brameren.Payment
