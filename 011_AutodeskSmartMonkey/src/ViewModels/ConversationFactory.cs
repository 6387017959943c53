using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey.ViewModels
{
    /// <summary>
    /// Helper class to create conversations.
    /// </summary>
    public class ConversationFactory
    {
        /// <summary>
        ///  Creates a conversation in terms of target object type.
        /// </summary>
        /// <param name="target">Reference object to create the conversation.</param>
        /// <returns></returns>
        public static IConversation CreateConversation(object target)
        {
            // Returns null for any target that is neither a user nor a project decorator; callers
            // must check for that.
            IConversation identity = null;
            if (target is UserDataBindingDecorator)
            {
                // A user decorator gives a one-to-one conversation and a project decorator gives a
                // group conversation.
                identity = new PrivateConversation(target as UserDataBindingDecorator);
            }
            else if (target is ProjectDataBindingDecorator)
            {
                identity = new ProjectConversation(target as ProjectDataBindingDecorator);
            }

            return identity;
        }
    }
}
