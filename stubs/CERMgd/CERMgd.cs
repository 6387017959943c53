// Stand-in for the crash error reporting library (CERMgd), which is not rebuilt: no dump is made or
// sent; the request is written to the error output.
using System;

namespace Autodesk.SmartMonkey.API.Util
{
    public static class CERMgd
    {
        public static void SendMiniDump()
        {
            Console.Error.WriteLine("CERMgd: mini dump of process {0} requested (not sent)", System.Diagnostics.Process.GetCurrentProcess().Id);
        }
    }
}
