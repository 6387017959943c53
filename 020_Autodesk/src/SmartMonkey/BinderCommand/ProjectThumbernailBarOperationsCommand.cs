/*
 * Backs a member thumbnail menu whose parameter is a two-item list of a menu header string and a
 * MembershipDecorator. CanExecute enables "go to talk" for members other than the current user,
 * and "add to contacts" only for such members who are not already friends. Execute acts only on
 * the go-to-talk header, by publishing a chat event.
 */
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Autodesk.SmartMonkey.BinderCommand
{
    public class ProjectThumbernailBarOperationsCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            List<object> parameters = parameter as List<object>;
            // Anything other than a List<object> of exactly two items disables the command; for
            // example, a lone header string yields false.
            if (null == parameters || parameters.Count != 2)
                return false;
            string comm = parameters[0] as string;
            MembershipDecorator member = parameters[1] as MembershipDecorator;

            if (null == member || null == member.User)
                return false;
            // Headers are matched by string equality with resource strings, so any other header,
            // including null, falls through to false.
            if (comm == Resources.Resources.MenuHeaderGoToTalk)
            {
                return member.User.UserId != UserService.GetCurrentUserId();                
            }
            if (comm == Resources.Resources.MenuHeaderAddtoContacts)
            {
                return !DB.MonkeyDataCacheManager.IsMyFriend(UserService.GetCurrentUserId(), member.User.UserId) && member.User.UserId != UserService.GetCurrentUserId();                
            }
            return false;
        }

        public event EventHandler CanExecuteChanged
        {
            // WPF re-evaluates CanExecute on its own requery cycles, because the command never
            // raises this event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            List<object> parameters = parameter as List<object>;
            if (null == parameters || parameters.Count != 2)
                return;
            string comm = parameters[0] as string;
            MembershipDecorator member = parameters[1] as MembershipDecorator;
            if (null == member)
                return;
            
            if (comm == Resources.Resources.MenuHeaderGoToTalk)
            {
                GoToTalk(member);
            }            
        }

        private void GoToTalk(MembershipDecorator member)
        {
            // Subscribers to the shared ChatEvent instance receive a new conversation created for
            // the member's user.
            ChatEvent.Instance.Publish(new ChatEventArgs()
            {
                Conversation = ConversationFactory.CreateConversation(member.User)
            });        
        }
    }
}
