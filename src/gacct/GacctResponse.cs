/*
 * Listener interface for gacct responses, plus the structs that the response containers copy out
 * of native memory. Each meta struct begins with a GACCTError, whose layout of a 4-byte Bool, an
 * ANSI string pointer and an int must match the native side.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace brameren.gacct
{
    public interface IGacctListener
    {
        void OnAgeResponse(AgeResponse response);

        void OnChargeLimitResponse(ChargeLimitResponse response);

        void OnVerifyResponse(VerifyResponse response);
    }

    public struct MetaAge
    {
        public GACCTError error;
    }

    /// <summary>
    /// Has no fields, so an AgeResponse's Contents holds empty entries whose number comes only from
    /// contentCount.
    /// </summary>
    public struct Age
    {
    }

    public struct MetaChargeLimit
    {
        public GACCTError error;
    }

    public struct MetaVerify
    {
        public GACCTError error;
        public int CurrentFreeCoin;
        public int CurrentPaidCoin;
        public int AdditionalFreeCoin;
        public int AdditionalPaidCoin;
    }

    public struct GACCTError
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool isError;

        [MarshalAs(UnmanagedType.LPStr)]
        public string reasons;

        public int statusCode;
    }

    public struct ChargeLimit
    {
        public double price;

        [MarshalAs(UnmanagedType.Bool)]
        public bool active;
    }
}
