/*
 * Answers a UI request for help links: for each requested item guid it asks the help-links
 * provider for a URI, then sends the whole map back to the UI in one reply event.
 */
using System;
using Autodesk.C4R.PAC.Core.HelpingSystem;
using RevitAccelerator.UiInterop.Eventing;
using RevitAccelerator.UiInterop.Events.Core;
using RevitAccelerator.UiInterop.Events.UI;

namespace Autodesk.C4R.PAC.Core.PacEventsHandling.PacEventHandlers
{
    public class GetHelpItemUrlsEventHandler : IPacEventHandler
    {
        private readonly IPacEventManager _coreToUiEventManager;
        private readonly IHelpLinksProvider _helpLinksProvider;
        public Type PacEventType => typeof(GetHelpItemUrlsEvent);

        public GetHelpItemUrlsEventHandler(
            IPacEventManager coreToUiEventManager,
            IHelpLinksProvider helpLinksProvider)
        {
            _coreToUiEventManager = coreToUiEventManager;
            _helpLinksProvider = helpLinksProvider;
        }

        public void HandlePacEvent(PacEvent evnt)
        {
            // Events of any other type are ignored, and no reply is sent for them.
            if (!(evnt is GetHelpItemUrlsEvent uiToCoreEvent))
            {
                return;
            }

            HelpItemUrlsFilledEvent coreToUiEvent = new HelpItemUrlsFilledEvent
            {
                ItemUris = new System.Collections.Generic.Dictionary<string, Uri>()
            };
            // Keys are the guids as given. A guid repeated in ItemGuids makes Dictionary.Add
            // throw, and then no reply is sent.
            foreach (string itemGuid in uiToCoreEvent.ItemGuids)
            {
                coreToUiEvent.ItemUris.Add(
                    itemGuid,
                    _helpLinksProvider.GetHelpUri(itemGuid)
                );

            }
            _coreToUiEventManager.Send(coreToUiEvent);
        }
    }
}
