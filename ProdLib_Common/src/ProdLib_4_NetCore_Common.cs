using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Windows;
using Microsoft.Win32;
using System.Collections.Specialized;     //для работы с объектом NameValueCollection

namespace ProdLib_Common
{
    // @Intf_API_CommandData_Extention__v2@
    internal enum StateAction
    {
        /// <summary>
        /// Underlying values 0 to 4 are explicit, so the numbering must stay fixed when this value
        /// is passed on as an integer.
        /// </summary>
        Ignore = 0,
        Verify = 1,
        Close = 2,
        AutoCache = 3,
        AutoCacheFlush = 4
    }
    internal enum UnionChoice
    {
        /// <summary>
        /// Numbering starts at 1, so Catalog through Cert are 2 to 5; zero is not a defined choice.
        /// </summary>
        File = 1,   // Signed file.
        Catalog,    // Signed file in a catalog.
        Blob,       // Signed blob.
        Signer,     // Used for calling the verification provider.
        Cert        // For viewing certificate information.
    }
    internal enum UiChoice
    {
        All = 1,    // All: Displays UI window.
        NoUI = 2,   // No UI: No UI, hWnd is ignored.
        NoBad = 3,   // No Bad: UI only on error.
        NoGood = 4    // No Good: UI only on success.
    }
    internal enum RevocationCheckFlags
    {
        /// <summary>
        /// WholeChain takes the next value, 1.
        /// </summary>
        None = 0,
        WholeChain
    }
    internal enum UIContext
    {
        Execute,
        Install
    }
    public interface IItemRevitExtensionV2
    {
        /// <summary>
        /// Takes the command data as an untyped object, so callers pass it without this library
        /// referencing the host types.
        /// </summary>
        string OnInsertRequested(object commanddata, EventArgs e);
        /// <summary>
        /// Added element ids are given as long values.
        /// </summary>
        string AfterInsertRequestedLong(object commanddata, EventArgs e, IList<long> addedElementsIds);
    }
    // @Intf_API_CommandData_Extention__v2@




    // @Intf_JoinTypeClipperLib__v1@

    public enum JoinType
    {
        jtSquare,
        jtRound,
        jtMiter
    }

    // @Intf_JoinTypeClipperLib__v1@




    // @SRC_PolyTypeClipperLib__v1@

    public enum PolyType
    {
        ptSubject,
        ptClip
    }

    // @SRC_PolyTypeClipperLib__v1@



    // @Intf_PolyFillTypeClipperLib__v1@

    public enum PolyFillType
    {
        /// <summary>
        /// Member order sets the values 0 to 3; reordering changes any stored or passed integer.
        /// </summary>
        pftEvenOdd,
        pftNonZero,
        pftPositive,
        pftNegative
    }

    // @Intf_PolyFillTypeClipperLib__v1@

}
