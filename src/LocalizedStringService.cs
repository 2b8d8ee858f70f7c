/*
 * Wraps native exports of UTFConnector.dll that look up localized strings by 64-bit key, by string
 * key and by plain string, and that change the locale. Creating an instance stores it in the
 * current AppDomain's data under the name LocalizedStringService. Each lookup calls straight into
 * its native entry point, and StringFromVariantMarshaler turns the returned variant into a string.
 */
using System;
using System.Runtime.InteropServices;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public sealed class LocalizedStringService : IStringTable
    {
        /// <summary>
        /// Strings come back as variants for the custom marshaler; string keys go out as UTF-16
        /// because CharSet is Unicode.
        /// </summary>
        [DllImport("UTFConnector.dll", EntryPoint = "LocalizedStringService_GetLocalizedStringByUInt64", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringFromVariantMarshaler))]
        private static extern string LocalizedStringService_GetLocalizedStringByUInt64(ulong key);

        [DllImport("UTFConnector.dll", EntryPoint = "LocalizedStringService_GetLocalizedStringByStringKey", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringFromVariantMarshaler))]
        private static extern string LocalizedStringService_GetLocalizedStringByStringKey([MarshalAs(UnmanagedType.LPWStr)] string key);

        [DllImport("UTFConnector.dll", EntryPoint = "LocalizedStringService_GetLocalizedStringByString", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringFromVariantMarshaler))]
        private static extern string LocalizedStringService_GetLocalizedStringByString([MarshalAs(UnmanagedType.LPWStr)] string key);

        [DllImport("UTFConnector.dll", EntryPoint = "LocalizedStringService_ChangeLocale", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringFromVariantMarshaler))]
        private static extern void LocalizedStringService_ChangeLocale([MarshalAs(UnmanagedType.LPWStr)] string key);

        public LocalizedStringService()
        {
            // Each new instance overwrites the AppDomain entry, so the last one constructed is the
            // one stored.
            AppDomain.CurrentDomain.SetData("LocalizedStringService", this);
        }


        public string GetLocalizedString(ulong key)
        {
            return LocalizedStringService_GetLocalizedStringByUInt64(key);
        }

        /// <summary>
        /// Uses the string-key entry point, separate from the one behind
        /// GetLocalizedString(string).
        /// </summary>
        public string GetLocalizedStringByStringKey(string key)
        {
            return LocalizedStringService_GetLocalizedStringByStringKey(key);
        }

        #region IStringTable Members

        public string GetLocalizedString(string key)
        {
            return LocalizedStringService_GetLocalizedStringByString(key);
        }

        public void ChangeLocale(string locale)
        {
            LocalizedStringService_ChangeLocale(locale);
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public string GetLocale()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Returns null, as does the EP variant below.
        /// </summary>
        public string GetLocalizedLogoSuffix()
        {
            return null;
        }

        public string GetLocalizedLogoSuffixEP()
        {
            return null;
        }

    }
}
