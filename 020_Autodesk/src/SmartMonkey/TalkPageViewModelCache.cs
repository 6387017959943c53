/*
 * Keeps one TalkPageViewModel per conversation id in a static dictionary. The view model is
 * created on first request, so later lookups reuse the same instance and its state. Entries stay
 * until they are removed one by one or the cache is cleared.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.ViewModel;
using Autodesk.SmartMonkey.ViewModels;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using System.Windows;

namespace Autodesk.SmartMonkey
{
    public class TalkPageViewModelCache
    {
        private static Dictionary<string, TalkPageViewModel> _viewModelCache = new Dictionary<string, TalkPageViewModel>();

        public static TalkPageViewModel GetTalkTarget(IConversation conversation)
        {
            if (conversation == null)
            {
                return null;
            }

            if (!_viewModelCache.ContainsKey(conversation.Id))
            {
                // A later conversation object with the same id gets this cached view model, whose
                // TalkTarget still points at the first object.
                _viewModelCache.Add(conversation.Id, new TalkPageViewModel() { TalkTarget = conversation });
            }

            return _viewModelCache[conversation.Id];
        }

        public static void RemoveTalkTarget(IConversation conversation)
        {
            if (conversation == null)
            {
                return;
            }

            // Removing an id that is not cached does nothing.
            _viewModelCache.Remove(conversation.Id);
        }

        public static void Clear()
        {
            _viewModelCache.Clear();
        }
    }
}
