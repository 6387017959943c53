/*
 * Contract that maps a help item id to a Uri.
 */
using System;

namespace Autodesk.C4R.PAC.Core.HelpingSystem
{
    public interface IHelpLinksProvider
    {
        Uri GetHelpUri(string itemId);
    }
}
