/*
 * Wraps two Windows Installer functions from msi.dll. One resolves the file path of an installed
 * component for a given product. The other reads a shortcut to get the product code, feature ID
 * and component code behind it. Each wrapper allocates fixed-size StringBuilder buffers sized by
 * the constants, makes the native call, and turns the filled buffers into managed strings or
 * Guids.
 */
using System.Runtime.InteropServices;
using System.Text;
using System;

namespace dorridex
{
    class MSIInterop
    {
        #region External Publics
        public const string MSIDLL = "msi.dll";
        /// <summary>
        /// 38 characters fits a GUID in braced form: 32 hex digits, 4 hyphens and 2 braces.
        /// </summary>
        public const int MaxGuidLength = 38;
        public const int MaxPathLength = 1024;
        public const int MaxFeatureLength = 38;

        /// <summary>
        /// The W suffix names the wide-character entry points, and CharSet.Auto marshals strings as
        /// UTF-16 on Windows to match them.
        /// </summary>
        [DllImport(MSIDLL, CharSet = CharSet.Auto)]
        static extern int
        MsiGetComponentPathW(
            [MarshalAs(UnmanagedType.LPTStr)]
         string product,
            [MarshalAs(UnmanagedType.LPTStr)]
         string component,
            StringBuilder path,
            ref int pathLength
        );

        [DllImport(MSIDLL, CharSet = CharSet.Auto)]
        static extern uint
        MsiGetShortcutTargetW(
            [MarshalAs(UnmanagedType.LPTStr)]
         string shortcutTarget,
            StringBuilder productCode,
            StringBuilder featureID,
            StringBuilder componentCode
        );
        #endregion

        public static string GetComponentPath(string product, string component)
        {
            // pathLength goes in as the buffer capacity (1024) and is passed by ref, so the native
            // call can overwrite it with a length it reports.
            int pathLength = MaxPathLength;
            StringBuilder path = new StringBuilder(pathLength);
            int err = MsiGetComponentPathW(product, component, path, ref pathLength);
            // Returns whatever text the native call left in the buffer, or an empty string if it
            // wrote nothing.
            return path.ToString();
        }

        // returns the MSI result code; product, feature and component come back through the out parameters
        public static uint
        GetShortcutTarget(string shortcutTarget, out Guid productCode, out string featureId, out Guid componentCode)
        {
            // Each buffer has one slot beyond the maximum text length for the terminating null,
            // e.g. 38 + 1 = 39 for a GUID.
            StringBuilder productCodeBuf = new StringBuilder(MaxGuidLength + 1);
            StringBuilder featureIdBuf = new StringBuilder(MaxFeatureLength + 1);
            StringBuilder componentCodeBuf = new StringBuilder(MaxGuidLength + 1);

            uint err = MsiGetShortcutTargetW(shortcutTarget, productCodeBuf, featureIdBuf, componentCodeBuf);

            // The buffers hold GUIDs only when the call succeeds (0); otherwise the GUIDs are left
            // empty and the caller gets the code through the return value.
            productCode = err == 0 ? new Guid(productCodeBuf.ToString()) : Guid.Empty;
            // The feature ID is copied whatever the result code, so after a failure it holds
            // whatever the native call left, possibly an empty string.
            featureId = featureIdBuf.ToString();
            componentCode = err == 0 ? new Guid(componentCodeBuf.ToString()) : Guid.Empty;

            return err;
        }
    }
}
