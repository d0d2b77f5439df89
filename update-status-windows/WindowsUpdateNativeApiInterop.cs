/*
 * Declares just enough of the Windows Update Agent COM API for the status check: a session creates
 * a searcher, whose Search returns a result exposing the Count of its update collection. Each
 * interface is an embedded type matched by its Guid. The declared members must keep their order so
 * that they bind to the right COM vtable slots.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WUApiLib
{
    [ComImport]
    [TypeIdentifier]
    [Guid("D40CFF62-E08C-4498-941A-01E25F0FD33C")]
    public interface ISearchResult
    {
        void _VtblGap1_2();

        [DispId(1610743811)]
        UpdateCollection Updates
        {
            [DispId(1610743811)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("8F45ABF1-F9AE-4B95-A933-F0F66E5056EA")]
    public interface IUpdateSearcher
    {
        /// <summary>
        /// Reserves the twelve vtable slots ahead of Search, so that Search and then Online bind to
        /// the slots that follow in order.
        /// </summary>
        void _VtblGap1_12();

        [DispId(1610743820)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISearchResult Search([In][MarshalAs(UnmanagedType.BStr)]string criteria);

        [DispId(1610743821)]
        bool Online
        {
            [DispId(1610743821)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1610743821)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("07F7438C-7709-4CA5-B518-91279288134E")]
    public interface UpdateCollection
    {
        void _VtblGap1_3();

        [DispId(1610743809)]
        int Count
        {
            [DispId(1610743809)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("816858A4-260D-4260-933A-2585F1ABC76B")]
    public interface IUpdateSession
    {
        void _VtblGap1_5();

        [DispId(1610743812)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IUpdateSearcher CreateUpdateSearcher();
    }

    /// <summary>
    /// The CoClass attribute lets new UpdateSession() create an UpdateSessionClass COM object and
    /// hand it back through this interface.
    /// </summary>
    [ComImport]
    [Guid("816858A4-260D-4260-933A-2585F1ABC76B")]
    [CoClass(typeof(UpdateSessionClass))]
    public interface UpdateSession : IUpdateSession
    {
    }

    /// <summary>
    /// Its Guid is the class id the runtime passes to COM when a session is constructed.
    /// </summary>
    [ComImport]
    [Guid("4CB43D7F-7EEE-4906-8698-60DA1C38F2FE")]
    [ClassInterface(ClassInterfaceType.None)]
    public class UpdateSessionClass
    {
    }
}
