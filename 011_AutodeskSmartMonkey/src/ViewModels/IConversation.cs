/*
 * Declares what a chat conversation exposes to the view models: its id, display name, avatar path,
 * chat type, video-chat ability, target object, online status and recipient ids. It also exposes
 * an observable message list, methods to add live and history messages, and a factory for the send
 * request.
 */
namespace Autodesk.SmartMonkey.ViewModels
{
    using System.Collections.ObjectModel;
    using Autodesk.SmartMonkey.Contract.DataContracts;
    using Autodesk.SmartMonkey.DBAPI;

    using global::SmartMonkey.Common;

    public interface IConversation
    {
        string Id { get; }

        string DisplayName { get; }

        string AvatarPath { get; }

        ChatType ChatType { get; }

        bool CanVideoChat { get; }

        object Target { get; }

        UserOnlineStatus OnlineStatus { get; }

        string[] ToIds { get; }

        ObservableCollection<TalkMessageDecoratorBase> Messages { get; }

        bool AddTalkMessage(string curUserId, string TargetId, TalkMessageDecoratorBase message);

        bool AddHistoryMessage(string curUserId, string TargetId, TalkMessageDecoratorBase message);

        Message_Send_Request CreateMessageSendRequest(string msg, bool containsFile, FileData files);
    }
}
