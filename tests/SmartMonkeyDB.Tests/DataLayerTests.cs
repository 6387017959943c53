/*
 * Exercises the chat client's data layer against a local chat server and storage server, which a
 * shared fixture starts once for the whole test class. The areas covered are the encrypted
 * per-user disk cache, the contact book and category order, message caching and send results, the
 * history cap, recent chats and unread counts, timeline activities, notifications and file upload.
 * Each test registers fresh users through RestfulAPI, which keeps the credential of the user it
 * last registered. So the signed-in user in a test is whichever it registers last with signIn left
 * true. The caches are static and keyed by user id, which is why test parallelization is turned
 * off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Utility;
using SmartMonkey.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartMonkeyDB.Tests
{
    /// <summary>The chat server's replacement on 18620 (the tests' App.config) and the storage replacement on 18621 it hands out.</summary>
    public sealed class Servers : IDisposable
    {
        /// <summary>
        /// The chat server is created first because the storage server is handed the chat server's
        /// IsIssuedStorageKey check as its key test. The chat server is then told which S3
        /// configuration to give out, pointing at the storage server.
        /// </summary>
        public Servers()
        {
            Chat = new ChatServer.ChatServer(18620);
            Storage = new StorageServer.StorageServer(18621, Chat.IsIssuedStorageKey);
            // These are the storage settings the chat server returns to clients. ServiceURL sends
            // uploads to the local storage server. DataLocation is the key prefix the upload test
            // looks objects up under, as chat-files/ followed by the file id.
            Chat.SetStorageConfiguration("S3", new Dictionary<string, string>
            {
                { "Region", "us-east-1" }, { "DataLocation", "chat-files" }, { "ServiceURL", Storage.Address.ToString() }
            });
        }

        public ChatServer.ChatServer Chat { get; }
        public StorageServer.StorageServer Storage { get; }

        /// <summary>
        /// Disposes in reverse order of creation: storage first, because it holds the chat server's
        /// key check.
        /// </summary>
        public void Dispose()
        {
            Storage.Dispose();
            Chat.Dispose();
        }
    }

    /// <summary>
    /// xUnit builds one Servers for every test in this class and disposes it after the last one, so
    /// both ports stay bound for the whole class.
    /// </summary>
    public class DataLayerTests : IClassFixture<Servers>
    {
        private readonly Servers _servers;

        public DataLayerTests(Servers servers)
        {
            _servers = servers;
            // xUnit makes a new instance per test, so this resets the static unread callback
            // before each test. Without it, the counter installed by the recent-chat test would
            // keep counting in later tests.
            MonkeyDataCacheManager.OnUnreadMessageUpdate = () => { };
        }

        /// <summary>Registers a new user with the chat server, signed in as it when signIn (RestfulAPI keeps its credential).</summary>
        private static string Register(string name, bool signIn = true)
        {
            // UpdateSmartMonkeyUser leaves RestfulAPI signed in as the new user. Saving the old
            // credential lets a test register the other party without changing who is signed in.
            var previous = RestfulAPI.Credential;
            // The GUID suffix makes each AutodeskID unique, so repeated runs against the same
            // server never reuse a user. The display name stays the plain name the assertions
            // compare against.
            var credential = RestfulAPI.UpdateSmartMonkeyUser(new UserDTO { AutodeskID = name + Guid.NewGuid().ToString("N"), DisplayName = name });
            if (!signIn)
            {
                RestfulAPI.Credential = previous;
            }
            return credential.UserId.ToString();
        }

        /// <summary>
        /// Builds an outgoing text as the client holds it before the server answers:
        /// SendingPending, with no server MessageId. The local id is what a later
        /// SendMessageResult.LocalMessageId is matched against.
        /// </summary>
        private static TextMessageDecorator Text(string from, string text, string localId = null)
        {
            return new TextMessageDecorator { FromUserId = from, Message = text, LocalMessageId = localId, TimeStamp = DateTime.UtcNow, SendOrSaveStatus = SendOrSaveStatus.SendingPending };
        }

        [Fact]
        public void TheUserCacheIsWrittenEncryptedAndReadBackAndAnotherVersionOrAnUnreadableFileIsDropped()
        {
            // A fresh GUID as the user id gives this test its own cache file and its own cache
            // item.
            string me = Guid.NewGuid().ToString();
            string path = FileUtilities.GetDataCachePath(me);
            MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(me).LastTalkDataCache.Add("friend-of-" + me);
            // Writes the whole static cache to the user's file. Because the file is encrypted, the
            // marker must not appear in it as plain text.
            MonkeyDataCache.Serialize(me);
            Assert.DoesNotContain("friend-of-", File.ReadAllText(path));

            // The entry is removed from memory first, so finding it again after DeSerialize proves
            // it came back from the disk.
            MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(me).LastTalkDataCache.Remove("friend-of-" + me);
            MonkeyDataCache.DeSerialize(me);
            Assert.Contains("friend-of-" + me, MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(me).LastTalkDataCache.FriendOrGroupIds);

            // Another user's name doesn't open the file: it is deleted and the cache in memory stays.
            string other = Guid.NewGuid().ToString();
            File.Copy(path, FileUtilities.GetDataCachePath(other));
            // Held to compare identity, because a successful DeSerialize replaces
            // MonkeyDataCacheInstance with the loaded object.
            var loaded = MonkeyDataCache.MonkeyDataCacheInstance;
            MonkeyDataCache.DeSerialize(other);
            Assert.Same(loaded, MonkeyDataCache.MonkeyDataCacheInstance);
            Assert.False(File.Exists(FileUtilities.GetDataCachePath(other)));

            // A cache of another version is dropped too.
            FieldInfo version = typeof(MonkeyDataCache).GetField("m_cacheVersion", BindingFlags.Instance | BindingFlags.NonPublic);
            // m_cacheVersion is private, so reflection raises it by one for the write only and
            // restores it before the read. The file then carries a version one above the running
            // one.
            int current = (int)version.GetValue(loaded);
            version.SetValue(loaded, current + 1);
            MonkeyDataCache.Serialize(me);
            version.SetValue(loaded, current);
            MonkeyDataCache.DeSerialize(me);
            Assert.Same(loaded, MonkeyDataCache.MonkeyDataCacheInstance);
            Assert.False(File.Exists(path));
        }

        /// <summary>
        /// UpdateContacts merges the book through CacheSynchServerHelper.SynchWithServer, which asks WPF's
        /// CollectionViewSource for the list's view: that step is checked by reading. This follows the book from
        /// the server into the caches as that merge's creators make the items, and a category's move.
        /// </summary>
        [Fact]
        public void TheContactBookComesFromTheServerAndAMovedCategoryTakesItsTargetsPlaceOnBothSides()
        {
            // Bea is registered without signing in, so Ann, registered next, is the user the
            // category and contact calls act on.
            string friend = Register("Bea", signIn: false);
            string me = Register("Ann");
            // Creates categories A, B, C and D in that order. ids keeps their server ids by
            // position (0 is A, 3 is D) for the order checks at the end.
            var ids = new[] { "A", "B", "C", "D" }.Select(name => RestfulAPI.AddCategory(name).CategoryId).ToList();
            Assert.True(RestfulAPI.AddContactToCategory(friend, ids[2]));

            ContactBookDTO book = RestfulAPI.GetContactBook();
            MonkeyDataCacheItem cache = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(me);
            // The cache holds no users yet, so Bea is not a friend until the book's contacts are
            // added below.
            Assert.False(MonkeyDataCacheManager.IsMyFriend(me, friend));
            // Does what the merge's item creators do: a user entry and a contact entry for each
            // contact in the book.
            foreach (ContactDTO contact in book.Contacts)
            {
                cache.UsersDataCache.Add(new UserDataBindingDecorator(contact.Profile, me));
                cache.ContactCache.Add(new ContactDecorator(contact, me));
            }
            foreach (CategoryDTO category in book.Categories)
            {
                // CategoryFactory is given the categories already added, so each new category is
                // built against the items made before it.
                cache.CategoryDataCache.Add(CategoryFactory.GenerateCategory(category, cache.CategoryDataCache.Items));
            }
            Assert.True(MonkeyDataCacheManager.IsMyFriend(me, friend));
            // Bea, placed in category C on the server, comes back as that category's only contact.
            Assert.Equal("Bea", cache.CategoryDataCache.Get(ids[2]).Contacts.Single().User.UserName);

            // Moving B down onto D: A, C, D, B (and C up onto A: C, A, D, B), on the server and in the cache.
            foreach (var (move, target) in new[] { (1, 3), (1, 0) })
            {
                // The list is re-sorted by Index on each pass because Move renumbers the indexes.
                // move and target are therefore positions in the current order, not in the
                // creation order.
                var ordered = cache.CategoryDataCache.Items.OrderBy(c => c.Index).ToList();
                Assert.True(RestfulAPI.MoveCategory(ordered[move].CategoryId, ordered[target].CategoryId, true));
                cache.CategoryDataCache.Move(ordered[move], target);
            }
            // C, A, D, B expressed as ids: ids[2], ids[0], ids[3], ids[1].
            var expected = new[] { ids[2], ids[0], ids[3], ids[1] };
            Assert.Equal(expected, RestfulAPI.GetContactBook().Categories.Select(c => c.CategoryId));
            Assert.Equal(expected, cache.CategoryDataCache.Items.OrderBy(c => c.Index).Select(c => c.CategoryId));
            // After both moves the indexes must be dense, 0 to 3, not merely in order.
            Assert.Equal(new[] { 0, 1, 2, 3 }, cache.CategoryDataCache.Items.OrderBy(c => c.Index).Select(c => c.Index));
        }

        [Fact]
        public void ChatMessagesAreHeldOnceAndASentMessageTakesTheServersIdAndTime()
        {
            string friend = Register("Cal", signIn: false);
            string me = Register("Dee");
            MonkeyDataCacheItem cache = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(me);
            // Puts Cal into Dee's user cache so the private chat keyed by his id has a known
            // target.
            cache.UsersDataCache.Add(new UserDataBindingDecorator(_servers.Chat.GetUser(friend), me));

            // The temporary message, shown again while it is sent, is held once.
            Assert.True(MonkeyDataCacheManager.AddPrivateTalkMessage(me, friend, Text(me, "hello", "local-1")));
            // The same local id is added again and still returns true, yet held.Single below shows
            // only one item is kept.
            Assert.True(MonkeyDataCacheManager.AddPrivateTalkMessage(me, friend, Text(me, "hello", "local-1")));
            // A message of only whitespace is refused and not added.
            Assert.False(MonkeyDataCacheManager.AddPrivateTalkMessage(me, friend, Text(me, "  ", "local-2")));
            // The real send supplies the server's id and time. UpdateTalkMessage copies them onto
            // the pending item it finds by target id and local id.
            var response = RestfulAPI.SendMessage(new Message_Send_Request { ChatType = ChatType.OneOnOne, ToId = friend, FromUserId = me, Message = "hello" });
            Assert.True(MonkeyDataCacheManager.UpdateTalkMessage(me, new SendMessageResult
            {
                MessageTargetId = friend, LocalMessageId = "local-1", ServerMessageId = response.MessageId, ServerTimeStamp = response.SendTime
            }));
            var held = cache.PrivateChatDataCache.GetPrivateChatCacheItem(friend);
            Assert.Equal(SendOrSaveStatus.SendingSuccess, held.Single().SendOrSaveStatus);

            // The same message polled from the server replaces it in place.
            var polled = RestfulAPI.GetMessages(ChatType.OneOnOne, friend, 20).Messages.Single();
            // The polled copy carries the server id the held item has already taken. The add
            // succeeds but leaves a single item holding response.MessageId.
            Assert.True(MonkeyDataCacheManager.AddPrivateTalkMessage(me, friend, new TextMessageDecorator { MessageId = polled.Id, FromUserId = polled.FromUser.Id, Message = polled.Message, TimeStamp = polled.SendTime }));
            Assert.Equal(response.MessageId, held.Single().MessageId);

            // A project's messages go to its own list; a reply the server never saw fails.
            Assert.True(MonkeyDataCacheManager.AddGroupTalkMessage(me, "project-1", Text(me, "hi all", "local-3")));
            // A group message keyed by a project id goes to ProjectChatDataCache, in its own list
            // for that project.
            Assert.Single(cache.ProjectChatDataCache.GetProjectChatCacheItem("project-1"));
            Assert.True(MonkeyDataCacheManager.AddPrivateTalkMessage(me, friend, Text(me, "again", "local-4")));
            // A result with no server id or time is treated as a failed send. The pending local-4
            // item, the last in the list, becomes SendingError.
            MonkeyDataCacheManager.UpdateTalkMessage(me, new SendMessageResult { MessageTargetId = friend, LocalMessageId = "local-4" });
            Assert.Equal(SendOrSaveStatus.SendingError, held.Last().SendOrSaveStatus);
        }

        [Fact]
        public void HistoryStopsAt3000MessagesAndIsMatchedByServerIdOnly()
        {
            var chat = new ObservableCollection<TalkMessageDecoratorBase>();
            Assert.True(MonkeyDataCacheManager.AddHistoryTalkMessage(chat, new TextMessageDecorator { MessageId = "m1", Message = "old", SendOrSaveStatus = SendOrSaveStatus.Initial }));
            // A second message with the same server id m1 is refused.
            Assert.False(MonkeyDataCacheManager.AddHistoryTalkMessage(chat, new TextMessageDecorator { MessageId = "m1", Message = "old", SendOrSaveStatus = SendOrSaveStatus.Initial }));
            // Fills the list from its current count of 1 up to exactly 3000 items.
            for (int i = chat.Count; i < 3000; i++)
            {
                chat.Add(new TextMessageDecorator { MessageId = "x" + i, Message = "x" });
            }
            // With 3000 items held, a further history message with a new id is refused and the
            // count does not change.
            Assert.False(MonkeyDataCacheManager.AddHistoryTalkMessage(chat, new TextMessageDecorator { MessageId = "m0", Message = "older" }));
            Assert.Equal(3000, chat.Count);
        }

        [Fact]
        public void RecentChatsComeFromTheServersRecordsWithTheirUnreadCounts()
        {
            string friend = Register("Eve", signIn: false);
            string me = Register("Fay");
            // Fay, who is signed in, sends a private message to Eve and then a project message to
            // both of them. The assertions below expect the project chat at index 0 and the
            // private chat at index 1.
            RestfulAPI.SendMessage(new Message_Send_Request { ChatType = ChatType.OneOnOne, ToId = friend, Message = "one" });
            RestfulAPI.SendMessage(new Message_Send_Request { ChatType = ChatType.Project, ToId = "project-2", ProjectName = "Tower", UserIds = new[] { me, friend }, Message = "two" });

            var history = MonkeyDataCacheManager.GetChatHistoryCache(me);
            foreach (RecentChatRecordDTO record in RestfulAPI.GetRecentChatRecords(20))
            {
                // RecentChatRecordDTOToDataBinding turns each record into a project or a user
                // decorator; those types are checked below.
                history.AddRecentChat(MonkeyDataCacheManager.RecentChatRecordDTOToDataBinding(record, me));
            }
            var chats = history.GetChatHistory();
            Assert.Equal("Tower", Assert.IsType<RecentChatProjectDataBindingDecorator>(chats[0]).Project.ProjectName);
            var user = Assert.IsType<RecentChatUserDataBindingDecorator>(chats[1]);
            Assert.Equal(friend, user.TargetId);
            Assert.Equal("Eve", user.UserInfo.UserName);

            // Sets Eve to 2, the project to 1, then Eve to 0. Each of the three sets fires the
            // callback, so updates ends at 3 and the total is 1. LastTalkTargetId stays Eve, the
            // last target set, even though her count is now zero.
            int updates = 0;
            MonkeyDataCacheManager.OnUnreadMessageUpdate = () => updates++;
            var unread = MonkeyDataCacheManager.GetUnreadMessageCache(me);
            unread[friend] = 2;
            unread["project-2"] = 1;
            unread[friend] = 0;
            Assert.Equal(1, unread.UnreadMessageCount);
            Assert.Equal(friend, unread.LastTalkTargetId);
            Assert.Equal(3, updates);
        }

        /// <summary>
        /// TimelineFilterDecorator.UpdateActivities and UpdateTimelineFilters merge through the WPF-bound
        /// SynchWithServer (checked by reading); this follows the filters and activities from the server to the
        /// decorators that merge makes, and the unknown users it fetches.
        /// </summary>
        [Fact]
        public void TheTimelineReadsEachFiltersActivitiesAndFetchesTheirUnknownUsers()
        {
            string colleague = Register("Gus", signIn: false);
            string me = Register("Hal");
            // Makes model-3 Hal's active model, which GetUserById reports at the end of the test.
            RestfulAPI.SetActiveModel("project-3", "model-3", "Core.rvt");
            _servers.Chat.AddActivityFilter(me, new ActivityFilterResponseDTO { Id = "f1", Name = "Design", TagIds = new List<string> { "design" } });
            // Gus's activity on model-3 is tagged design, so it matches both the filter's tag
            // query and the model query below.
            _servers.Chat.AddActivity(new UserActivityDTO
            {
                Id = "a1", Verb = ActivityVerb.Update, CreatedOn = DateTime.UtcNow.AddMinutes(-5), ModifiedOn = DateTime.UtcNow.AddMinutes(-5),
                Subject = new ActivityObjectDTO { Id = colleague, Type = ActivityObjectType.User, DisplayName = "Gus" },
                Object = new ActivityObjectDTO { Id = "model-3", Type = ActivityObjectType.Model, DisplayName = "Core.rvt" }
            }, "design");
            // Hal's own collaboration entry on the same model. It is the second of the two
            // activities counted in TotalCount.
            Assert.True(RestfulAPI.AddCollaborationActivity("project-3", "model-3", CollaborationActionType.None, CollaborationFollowupActionType.None, "Core.rvt", "synced"));

            var filter = new TimelineFilterDecorator(RestfulAPI.GetActivityFilters(me).Single());
            Assert.Equal(new[] { "design" }, filter.TagIds);
            // Reading by the filter's tags returns only Gus's activity. The factory turns it into
            // a social-network decorator showing his name.
            var byTag = RestfulAPI.GetActivities(new Activities_Get_Request { TagIds = filter.TagIds.ToList(), Count = 10 }).Activities.Select(UDADataBindingDecoratorFactory.Generate).ToList();
            Assert.Equal("Gus", Assert.IsType<UDASocialNetworkDataBindingDecorator>(byTag.Single()).LeftDisPlayName);

            var onModel = RestfulAPI.GetActivities(new Activities_Get_Request { ActiveModelId = "model-3", Count = 10 });
            var decorators = onModel.Activities.Select(UDADataBindingDecoratorFactory.Generate).ToList();
            Assert.Equal(2, onModel.TotalCount);
            // The first decorator is a project decorator titled with the model name and in the
            // Completed state.
            Assert.Equal("Core.rvt", Assert.IsType<UDAProjectDataBindingDecorator>(decorators[0]).Title);
            Assert.Equal(ActivityComplementState.Completed, decorators[0].State);

            var known = new[] { me };
            // User-type subjects minus the ids already known (only Hal here) leave Gus's id.
            // GetUserByIds resolves it to his display name.
            var unknown = onModel.Activities.Where(a => a.Subject.Type == ActivityObjectType.User).Select(a => a.Subject.Id).Except(known);
            Assert.Equal(new[] { "Gus" }, RestfulAPI.GetUserByIds(unknown).Select(u => u.DisplayName));
            Assert.Equal("model-3", RestfulAPI.GetUserById(me).ModelId);
        }

        [Fact]
        public void AProcessingActivityBecomesDoubtfulAfterTheDefault180MinutesWhenTheSettingIsNoNumber()
        {
            // Builds a Processing state activity created the given number of minutes ago. At 170
            // minutes the status is still valid; at 190 it is past the 180-minute window and
            // Doubtful.
            Func<int, UDADataBindingDecorator> processing = minutes => UDADataBindingDecoratorFactory.Generate(new UserActivityDTO
            {
                Verb = ActivityVerb.State, CreatedOn = DateTime.UtcNow.AddMinutes(-minutes), Complement = new ActivityComplement { State = ActivityComplementState.Processing }
            });
            Assert.True(processing(170).IsValidProcessingStatus);
            Assert.Equal(AvailabilityStatus.Doubtful, processing(190).Availability);
        }

        [Fact]
        public void NotificationsAreSortedIntoTheirListsAndDismissed()
        {
            // Ida is registered without signing in and Jo is signed in, so Jo sends both messages
            // to Ida.
            string me = Register("Ida", signIn: false);
            string friend = Register("Jo");
            RestfulAPI.SendMessage(new Message_Send_Request { ChatType = ChatType.OneOnOne, ToId = me, Message = "ping" });
            RestfulAPI.SendMessage(new Message_Send_Request { ChatType = ChatType.Project, ToId = "project-4", ProjectName = "Mall", UserIds = new[] { me, friend }, Message = "all" });
            // Registering Ida's AutodeskID again signs in as Ida under the same user id, as the
            // next line checks. The notification calls that follow then read her notifications.
            var ida = RestfulAPI.UpdateSmartMonkeyUser(new UserDTO { AutodeskID = _servers.Chat.GetUser(me).AutodeskID, DisplayName = "Ida" });
            Assert.Equal(me, ida.UserId.ToString());
            // CreateNotificationDecorator picks a decorator type by notification type: a
            // private-message decorator for the direct message, a group decorator for the project
            // message.
            var all = new ObservableCollection<NotificationDataBindingDecorator>(RestfulAPI.GetNotifications().Select(NotificationDataBindingDecorator.CreateNotificationDecorator));
            Assert.IsType<PrivateMessageInformItemsDecorator>(all.Single(n => n.Type == NotificationType.DirectMessage && n.FromId == friend));
            Assert.IsType<GroupMessageInfoItemsDecorator>(all.Single(n => n.Type == NotificationType.ProjectMessage && n.FromId == "project-4"));

            var informItems = new ObservableCollection<NotificationDataBindingDecorator>(all.Where(n => n.IsInformItem()));
            var cache = MonkeyDataCacheManager.GetNotificationDataCache(me);
            // Against the empty cache an update is needed. After caching, a copy holding the same
            // items reports that none is needed.
            Assert.True(Utility.NeedUpdateCachedNotifications(cache.InformItems, informItems));
            MonkeyDataCacheManager.UpdateNotifications(me, informItems, NotificationDataBindingType.InformItems);
            MonkeyDataCacheManager.UpdateNotifications(me, all, NotificationDataBindingType.Notifications);
            // Assert.Same shows UpdateNotifications stores the very collection passed in, one per
            // list type. ActionItems is left empty.
            Assert.Same(informItems, cache.InformItems);
            Assert.Same(all, cache.Notifications);
            Assert.Empty(cache.ActionItems);
            Assert.False(Utility.NeedUpdateCachedNotifications(cache.InformItems, new ObservableCollection<NotificationDataBindingDecorator>(informItems)));

            // Dismissing every id listed from Jo leaves Ida with no notifications on the server.
            Assert.True(RestfulAPI.DismissNotifications(friend, all.Select(n => n.NotificationId)));
            Assert.Empty(RestfulAPI.GetNotifications());
        }

        [Fact]
        public void WorkSharingItemsKeepTheirReceivedTimeAndLoseTheStaleOnes()
        {
            string me = Guid.NewGuid().ToString();
            Func<string, NotificationDataBindingDecorator> item = id => new NotificationDataBindingDecorator(new NotificationData { NotificationId = id });
            // A GUID user has an empty notification cache, so the first update brings in a, b and
            // c.
            MonkeyDataCacheManager.UpdateNotifications(me, new ObservableCollection<NotificationDataBindingDecorator> { item("a"), item("b"), item("c") }, NotificationDataBindingType.WorkSharingItems);
            var cached = MonkeyDataCacheManager.GetNotificationDataCache(me).WorkSharingItems;
            cached[2].ReceivedOn = "earlier";
            // a and b are missing from the new list and are dropped, and d is added. c keeps the
            // ReceivedOn set on the cached item. The collection read earlier shows the result, so
            // the list is updated in place rather than replaced.
            MonkeyDataCacheManager.UpdateNotifications(me, new ObservableCollection<NotificationDataBindingDecorator> { item("c"), item("d") }, NotificationDataBindingType.WorkSharingItems);
            Assert.Equal(new[] { "c", "d" }, cached.Select(n => n.NotificationId));
            Assert.Equal("earlier", cached[0].ReceivedOn);
        }

        [Fact]
        public void AFileIsUploadedToStorageThroughTemporaryCredentialsAndDownloadedBack()
        {
            string me = Register("Kim");
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "drawing notes");

            // The upload uses temporary credentials that the chat server issues. The stored
            // object's key is DataLocation followed by the returned id.
            string fileId = Utility.UploadFileToStorage(me, file);

            var stored = _servers.Storage.Objects["chat-files/" + fileId];
            Assert.Equal("drawing notes", System.Text.Encoding.UTF8.GetString(stored.Content));
            // The access key stored with the object must be one the chat server issued, which ties
            // the upload to those credentials.
            Assert.True(_servers.Chat.IsIssuedStorageKey(stored.AccessKeyId));
            string copy = file + ".copy";
            Assert.True(RestfulAPI.DownloadFile(fileId, copy));
            Assert.Equal("drawing notes", File.ReadAllText(copy));
            // An id the storage does not hold makes DownloadFile return false.
            Assert.False(RestfulAPI.DownloadFile("no-such-file", copy + "2"));
            File.Delete(file);
            File.Delete(copy);
        }
    }
}
