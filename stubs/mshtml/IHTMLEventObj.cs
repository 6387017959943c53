// Stand-in for the browser engine's COM interop assembly: the event object a page event hands its
// handlers. The project browser only passes it on, so it declares no members (a dispatch interface
// is called late-bound, never through this declaration).
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport]
    [Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLEventObj
    {
    }
}
