/*
 * Drives the chat panel's view models and UI helpers against a local chat server with three
 * registered users, signed in as Ann. It covers the project chat and e-mail commands, conversation
 * identity and recipients, recent chats, sending and receiving a text, and the file checks before
 * sending. Conversations opened by commands are captured through the static ChatEvent with a
 * subscription that lasts only for the call. Users become known by being added to Ann's static
 * user cache. RestfulAPI, UserService and the caches are process-wide statics, so parallel test
 * runs are disabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.SmartMonkey;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.ViewModels;
using SmartMonkey.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartMonkeyUI.Tests
{
    /// <summary>The chat server's replacement on 18626 (App.config) with three users; the tests run signed in as Ann.</summary>
    public sealed class Server : IDisposable
    {
        /// <summary>
        /// The chat server is started in the field initializer, before the constructor registers
        /// users against it.
        /// </summary>
        public readonly ChatServer.ChatServer Chat = new ChatServer.ChatServer(18626);
        public readonly Dictionary<string, Membership_Authenticate_Response> Credentials = new Dictionary<string, Membership_Authenticate_Response>();

        public Server()
        {
            // Ann is registered last, so she holds RestfulAPI's credential once the fixture is
            // built. Each test also signs in as Ann explicitly.
            foreach (string name in new[] { "Bob", "Carol", "Ann" })
            {
                Credentials[name] = RestfulAPI.UpdateSmartMonkeyUser(new UserDTO { AutodeskID = name.ToLower() + "-adsk", DisplayName = name });
            }
        }

        public string Id(string name)
        {
            return Credentials[name].UserId.ToString();
        }

        public void Dispose()
        {
            Chat.Dispose();
        }
    }

    public class ViewModelTests : IClassFixture<Server>
    {
        private readonly Server _server;
        private readonly string _me;

        public ViewModelTests(Server server)
        {
            // Runs before each test and signs Ann back in, since a test such as the talk-page one
            // switches to Bob.
            _server = server;
            SignInAs("Ann");
            _me = server.Id("Ann");
            MonkeyDataCacheManager.OnUnreadMessageUpdate = () => { };
        }

        private void SignInAs(string name)
        {
            // RestfulAPI and UserService each hold their own credential, so both are set; the
            // profile is then reloaded for the new user.
            RestfulAPI.Credential = _server.Credentials[name];
            UserService.GetInstance().UserCredential = _server.Credentials[name];
            UserService.GetInstance().UpdateUserProfile();
        }

        /// <summary>A user in Ann's cache, as the caches hold the users they know.</summary>
        private UserDataBindingDecorator User(string name, UserOnlineStatus status)
        {
            // Uses the server's real id, so ToIds and the ids from history match the server. The
            // address is the lower-case name at example.com, as the e-mail test expects.
            var user = new UserDataBindingDecorator(new UserDTO
            {
                Id = Guid.Parse(_server.Id(name)), AutodeskID = name.ToLower() + "-adsk", DisplayName = name, Status = status,
                ContactInfo = new ContactInfo { Email = name.ToLower() + "@example.com" }
            }, _me);
            MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(_me).UsersDataCache.Add(user);
            return user;
        }

        /// <summary>
        /// Collects every conversation that ChatEvent publishes while the action runs.
        /// Unsubscribing in finally stops the handler outliving the call even if the action throws.
        /// </summary>
        private static List<IConversation> Chats(Action action)
        {
            var chats = new List<IConversation>();
            Action<ChatEventArgs> onChat = args => chats.Add(args.Conversation);
            ChatEvent.Instance.Subscribe(onChat);
            try
            {
                action();
            }
            finally
            {
                ChatEvent.Instance.Unsubscribe(onChat);
            }
            return chats;
        }

        /// <summary>
        /// Records each address passed in. The alert variant records the same way, so either path
        /// counts as one send.
        /// </summary>
        private sealed class EmailSender : IEmailSender
        {
            public readonly List<string> Sent = new List<string>();

            public void SendEmail(string mailTo)
            {
                Sent.Add(mailTo);
            }

            public void SendEmailWithAlert(string mailTo, DependencyObject parent)
            {
                Sent.Add(mailTo);
            }
        }

        /// <summary>Job 3: a project's chat is the project's conversation; its e-mail goes to every other member the chat knows.</summary>
        [Fact]
        public void AProjectsChatIsTheProjectsConversationAndItsEmailGoesToEveryOtherMember()
        {
            // Carol is offline and still receives the e-mail. Dave matches no cached user and Ann
            // is the sender, so both are left out. That leaves the two addresses, each followed by
            // a semicolon.
            User("Ann", UserOnlineStatus.Available);
            User("Bob", UserOnlineStatus.Available);
            User("Carol", UserOnlineStatus.Offline);
            var project = new ProjectDataBindingDecorator(new ProjectDTO { CompositeId = "p-Tower", Name = "Tower" }, _me);
            // Dave is a hub member the chat server doesn't know yet.
            foreach (string id in new[] { "ann-adsk", "bob-adsk", "carol-adsk", "dave-adsk" })
            {
                project.Members.Add(new MembershipDecorator(id, project.ProjectId, _me));
            }
            var email = new EmailSender();
            var viewModel = new ProjectViewModel(new DependencyObject(), null, email);

            // Single shows the command publishes exactly one conversation, and its id is the
            // project's CompositeId.
            IConversation chat = Chats(() => viewModel.ProjectChatCommand.Execute(project)).Single();
            viewModel.SendEmailCommand.Execute(project);

            Assert.Equal(ChatType.Project, chat.ChatType);
            Assert.Equal("p-Tower", chat.Id);
            Assert.Equal("bob@example.com;carol@example.com;", email.Sent.Single());
        }

        /// <summary>A contact's conversation goes to the contact only while online; conversations made for one user are the same conversation.</summary>
        [Fact]
        public void AContactsConversationGoesToTheContactOnlyWhileOnlineAndIsOneConversationById()
        {
            UserDataBindingDecorator bob = User("Bob", UserOnlineStatus.Offline);
            IConversation chat = ConversationFactory.CreateConversation(bob);
            Assert.Equal(ChatType.OneOnOne, chat.ChatType);
            // ToIds follows Bob's status: empty while he is offline, his id once he becomes
            // Available, without creating the conversation again.
            Assert.Empty(chat.ToIds);

            bob.OnlineStatus = UserOnlineStatus.Available;
            Assert.Equal(new[] { _server.Id("Bob") }, chat.ToIds);

            // A second conversation made for the same user is equal, hashes the same, and is found
            // in a HashSet that holds the first.
            IConversation again = ConversationFactory.CreateConversation(bob);
            Assert.Equal(chat, again);
            Assert.Equal(chat.GetHashCode(), again.GetHashCode());
            Assert.Contains(again, new HashSet<IConversation> { chat });
        }

        /// <summary>Job 8: a conversation with a new message comes first among the recent chats, and choosing it opens its chat.</summary>
        [Fact]
        public void ANewMessageMakesItsConversationARecentChatThatOpensItsChat()
        {
            IConversation toBob = ConversationFactory.CreateConversation(User("Bob", UserOnlineStatus.Available));
            var recent = new ChatHistoryViewModel();

            // Publishing the event alone makes the view model add the record. It is read as the
            // last of RecentChatContacts and is also stored in the cache's history.
            NewMessageEvent.Instance.Publish(new NewMessageEventArgs { Conversation = toBob });

            RecentChatDataBinding record = recent.RecentChatContacts.Last();
            Assert.Equal(_server.Id("Bob"), record.TargetId);
            Assert.Contains(record, MonkeyDataCacheManager.GetChatHistoryCache(_me).GetChatHistory());
            Assert.Equal(toBob, Chats(() => recent.ChatCommand.Execute(record)).Single());
        }

        /// <summary>Job 7: a text sent from the talk page shows at once, pending; the chat server's reply marks it sent; the other user's talk page receives it.</summary>
        [Fact]
        public void ATextSentFromTheTalkPageIsPendingThenSentAndTheOtherUserReceivesIt()
        {
            TalkPageViewModel toBob = TalkPageViewModelCache.GetTalkTarget(ConversationFactory.CreateConversation(User("Bob", UserOnlineStatus.Available)));
            // The temporary message comes without a local id. Setting local-1 lets
            // UpdateTalkMessage find it once the send returns.
            TalkMessageDecoratorBase shown = UIUtility.CreateTempTalkMessage("hello Bob", null, toBob.TalkTarget.ChatType);
            shown.LocalMessageId = "local-1";
            Assert.True(toBob.TalkTarget.AddTalkMessage(_me, toBob.TalkTarget.Id, shown));
            Assert.Contains(shown, toBob.TalkTarget.Messages);

            // The local id is passed with the send so the result names the message it belongs to.
            SendMessageResult sent = toBob.SendMessage("hello Bob", null, shown.LocalMessageId);
            Assert.True(MonkeyDataCacheManager.UpdateTalkMessage(_me, sent));

            Assert.Equal(SendOrSaveStatus.SendingSuccess, shown.SendOrSaveStatus);
            Assert.Equal(sent.ServerMessageId, shown.MessageId);
            string bob = _server.Id("Bob");
            // Switches to Bob and builds a conversation from Ann's profile as Bob sees it, so the
            // message is read from the receiver's side.
            SignInAs("Bob");
            var fromAnn = new TalkPageViewModel { TalkTarget = ConversationFactory.CreateConversation(new UserDataBindingDecorator(RestfulAPI.GetUserById(_me), bob)) };
            var received = new List<TalkMessageDecoratorBase>();
            string from = null;
            // Starts with an empty id list and a null sender. The received list gets the message
            // and from comes back as Ann's id.
            Assert.True(fromAnn.GetLatestMessage(new List<int>(), received, ref from));
            Assert.Equal("hello Bob", Assert.IsType<TextMessageDecorator>(received.Single()).Message);
            Assert.Equal(_me, from);
        }

        /// <summary>Job 7's file checks: a restricted type (App.config: exe, .BAT), an empty file and one over 20 MB are refused with their reason.</summary>
        [Fact]
        public void AFileIsRefusedForItsTypeItsEmptinessOrItsSize()
        {
            // A new folder for each run keeps these files apart from others, and the finally block
            // removes it.
            string folder = Path.Combine(Path.GetTempPath(), "smk-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string File(string name, long length)
                {
                    string path = Path.Combine(folder, name);
                    using (var stream = System.IO.File.Create(path))
                    {
                        // SetLength gives each file its size without writing any content.
                        stream.SetLength(length);
                    }
                    return path;
                }
                string reason = null;
                foreach (var (path, expected) in new[]
                {
                    (File("setup.exe", 1), Autodesk.SmartMonkey.Resources.Resources.InvalidFileExtensionForSending),
                    (File("run.bat", 1), Autodesk.SmartMonkey.Resources.Resources.InvalidFileExtensionForSending),
                    (File("empty.txt", 0), Autodesk.SmartMonkey.Resources.Resources.FailedToSendZeroFile),
                    (File("scan.pdf", 20971521), string.Format(Autodesk.SmartMonkey.Resources.Resources.FailedToSendLargeFile, 20)),
                })
                {
                    Assert.False(UIUtility.IsFileValidForSending(path, ref reason), path);
                    Assert.Equal(expected, reason);
                }
                // reason is set in advance to show that a passing file leaves it untouched.
                reason = "unchanged";
                // A file of exactly 20971520 bytes passes, so the limit includes 20 MB itself.
                Assert.True(UIUtility.IsFileValidForSending(File("plan.pdf", 20971520), ref reason));
                Assert.Equal("unchanged", reason);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
