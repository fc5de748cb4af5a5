/*
 * Checks a file's Authenticode signature by calling WinVerifyTrust through P/Invoke.
 * VerifyFileCertificate fills a file-info structure and a trust-data structure that points to it,
 * then copies both into unmanaged memory. It runs a verify call and then a close call on the same
 * data, and throws when the verify result is not zero. The finally block frees both memory blocks
 * whether or not the check throws.
 */
using System;
using System.Runtime.InteropServices;

namespace ProdLib_Common
{
    /// <summary>
    /// Checks a file's Authenticode signature with Windows' WinVerifyTrust.
    /// </summary>
    public static class AuthenticodeTools
    {
        /// <summary>
        /// The action GUID passed to both WinVerifyTrust calls, so that verify and close use the
        /// same action.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Sequential layout with Unicode marshalling, so the path goes out as a wide string and
        /// the fields keep the order the native structure expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public UiChoice dwUIChoice;
            public RevocationCheckFlags fdwRevocationChecks;
            public UnionChoice dwUnionChoice;
            public IntPtr pFile;
            public StateAction dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public UIContext dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, IntPtr pWVTData);

        /// <summary>
        /// Throws when the file is not signed or its signature is not trusted. With
        /// checkRevocation the whole certificate chain is checked for revocation.
        /// </summary>
        public static void VerifyFileCertificate(string filePath, bool checkRevocation)
        {
            // cbStruct holds the marshalled size, which the native side reads as the size of the
            // structure.
            WinTrustFileInfo fileInfo = new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = filePath };
            // The native call takes pointers, so both structures are copied into unmanaged memory,
            // and data.pFile points at this first block.
            IntPtr pFile = Alloc(Marshal.SizeOf(typeof(WinTrustFileInfo)), AllocMethod.HGlobal);
            IntPtr pData = Alloc(Marshal.SizeOf(typeof(WinTrustData)), AllocMethod.HGlobal);
            try
            {
                // fDeleteOld is false because the newly allocated block holds no earlier structure
                // to release.
                Marshal.StructureToPtr(fileInfo, pFile, false);
                WinTrustData data = new WinTrustData
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                    dwUIChoice = UiChoice.NoUI,
                    fdwRevocationChecks = checkRevocation ? RevocationCheckFlags.WholeChain : RevocationCheckFlags.None,
                    dwUnionChoice = UnionChoice.File,
                    pFile = pFile,
                    dwStateAction = StateAction.Verify,
                    dwUIContext = UIContext.Execute
                };
                Marshal.StructureToPtr(data, pData, false);
                uint result = WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, pData);
                // The verify call leaves state behind, which the close action releases.
                data = (WinTrustData)Marshal.PtrToStructure(pData, typeof(WinTrustData));
                // The structure is read back first so that the state handle written by the verify
                // call into hWVTStateData is passed on to the close call.
                data.dwStateAction = StateAction.Close;
                Marshal.StructureToPtr(data, pData, true);
                WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, pData);
                // Checked only after closing, so the state is released even when the exception
                // follows. Zero means trusted, and any other code appears in the message as eight
                // hex digits.
                if (result != 0)
                {
                    throw new Exception("The digital signature of '" + filePath + "' is missing or not valid (0x" + result.ToString("X8") + ").");
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pFile);
                Marshal.FreeHGlobal(pData);
            }
        }

        private static IntPtr Alloc(int size, AllocMethod method)
        {
            // Each call in VerifyFileCertificate asks for HGlobal, which matches its FreeHGlobal
            // calls.
            return method == AllocMethod.HGlobal ? Marshal.AllocHGlobal(size) : Marshal.AllocCoTaskMem(size);
        }
    }
}
