/*
 * Declares the COM event interface, the event-source interface and the delegate for an HTML
 * document's context-menu event as type-equivalent local definitions. With them, MainWindow can
 * subscribe to oncontextmenu on the hosted page.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    [Guid("3050F613-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocumentEvents2
    {
        /// <summary>
        /// PreserveSig hands the handler's bool straight back to the document, where false cancels
        /// the default menu.
        /// </summary>
        [DispId(1023)]
	    [MethodImpl(MethodImplOptions.PreserveSig)]
        bool oncontextmenu([In][MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);
    }


    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents2_Event")]
    [Guid("3050F613-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    [ComEventInterface(typeof(HTMLDocumentEvents2), typeof(HTMLDocumentEvents2))]
    public interface HTMLDocumentEvents2_Event
    {
        event HTMLDocumentEvents2_oncontextmenuEventHandler oncontextmenu;
    }


    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents2_oncontextmenuEventHandler")]
    public delegate bool HTMLDocumentEvents2_oncontextmenuEventHandler([In][MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);
}
