/*
 * Meta block that ProductContainer reads ahead of the Product entries in a native product-details
 * buffer; its one flag is marshalled as a 4-byte Win32 BOOL.
 */
using UnityEngine;
using System.Runtime.InteropServices;


namespace brameren.Payment
{
    ////////////////////////////////////////////////////////////////////////////////
    /// Structure of native Meta Data
    ////////////////////////////////////////////////////////////////////////////////

    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    public  struct MetaProduct
    {
      [MarshalAs(UnmanagedType.Bool)]
      public bool iOSDoesAddPaymentTransaction;
    };
}
