/*
 * Shows user search results for the current user and lets them open a chat or add a contact from
 * those results. OnSearch receives a StartSearchEventArgs, records its timestamp and runs the user
 * search on a background task. A continuation on the UI thread then calls OnSearchFinished. That
 * method shows the results only if no newer search has started since, judged by comparing
 * timestamps. The constructor hands CommandAddContactFromSearch to CategoryMenuItemCommand as a
 * static delegate and subscribes to sign-out so the list is cleared. IsLoading and the prompt's
 * visibility track the search state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading.Tasks;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey;
using Autodesk.SmartMonkey.BinderCommand;
using SMCommon = SmartMonkey.Common;
using Autodesk.SmartMonkey.ViewModels;

namespace Autodesk.UserControls
{
    /// <summary>
    /// Interaction logic for SearchContactsPanel.xaml
    /// </summary>
    public partial class SearchContactsPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The category cache is re-read on every get, so OnSearchFinished raises a change for this
        /// property to make bindings pick up current categories.
        /// </summary>
        public ObservableCollection<CategoryDecorator> AvailableCategories
        {
            get 
            {
                return MonkeyDataCacheManager.GetCategoryDataCache(UserService.GetCurrentUserId()).Items;
            }
        }

        public SearchContactsPanel()
        {
            InitializeComponent();
            // Bindings in the markup resolve against this control's own properties, such as
            // IsLoading and AvailableCategories.
            this.DataContext = this;

            // The delegate is assigned, not added, so only the most recently constructed panel's
            // handler is held.
            CategoryMenuItemCommand.MethodAddContactFromSearch = new CategoryMenuItemCommand.DelAddContactFromSearch(CommandAddContactFromSearch);
            EventBase<SignOutEvent, SignOutEventArgs>.Instance.Subscribe(OnSignOut);
        }

        #region Fields
        private bool _isLoading;
        /// <summary>
        /// This starts true, so setting IsPromptShow to true before any change leaves the prompt's
        /// visibility untouched.
        /// </summary>
        private bool m_bPromptShow = true;
        #endregion

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                // PropertyChanged is raised only on a real change.
                if ((value != _isLoading))
                {
                    _isLoading = value;
                    OnPropertyChanged("IsLoading");
                }
            }
        }

        /// <summary>
        /// The flag for marking the latest search.
        /// </summary>
        private DateTime LatestSearchTimeStamp
        {
            get;
            set;
        }

        bool IsPromptShow
        {
            get
            {
                return m_bPromptShow;
            }
            set
            {
                // The early return skips redundant visibility updates. Hidden keeps the prompt's
                // layout space, unlike Collapsed.
                if (m_bPromptShow == value)
                {
                    return;
                }
                if (value)
                {
                    prompt.Visibility = Visibility.Visible;
                }
                else
                {
                    prompt.Visibility = Visibility.Hidden;
                }
                m_bPromptShow = value;
            }
        }

        private void OnSignOut(SignOutEventArgs arg)
        {
            Clear();
        }

        public void OnSearch(StartSearchEventArgs arg)
        {
            // Searches that arrive with null args or while the panel is hidden are dropped, and
            // any previous results stay in place.
            if (arg == null)
            {
                return;
            }

            if (this.IsVisible == false)
            {
                return;
            }

            // A blank key still takes the new timestamp, so a search already running will be
            // discarded when it finishes. The list is then cleared and the prompt shown.
            if (string.IsNullOrWhiteSpace(arg.Key))
            {
                LatestSearchTimeStamp = arg.TimeStamp;
                IsLoading = false;
                IsPromptShow = true;
                Clear();
                return;
            }
            IsPromptShow = false;

            PrepareForSearch(arg);

            // The background task writes this captured variable and the continuation reads it. The
            // continuation only starts after the task completes.
            IEnumerable<SearchedUserDataBindingDecorator> foundUsers = null;
            
            // FromCurrentSynchronizationContext needs a synchronization context, so OnSearch must
            // be called on the UI thread.
            Task.Factory.StartNew(
                () =>
                {
                    if (string.IsNullOrWhiteSpace(arg.Key) == false)
                    {
                        foundUsers = ProcessSearchAsync(arg.Key);
                    }
                },
                TaskCreationOptions.PreferFairness).ContinueWith(t =>
                    {
                        OnSearchFinished(foundUsers, arg);
                    },
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Handling the logic that should happen before the search actual start.
        /// </summary>
        private void PrepareForSearch(StartSearchEventArgs arg)
        {            
            LatestSearchTimeStamp = arg.TimeStamp;            
            IsLoading = true;
        }

        /// <summary>
        /// The actual search service wrapper which handle searching users for the given key.
        /// </summary>
        private IEnumerable<SearchedUserDataBindingDecorator> ProcessSearchAsync(string searchKey)
        {
            List<SearchedUserDataBindingDecorator> users = new List<SearchedUserDataBindingDecorator>();

            if (!string.IsNullOrEmpty(searchKey))
            {
                IUserService searchService = ServiceFactory.CreateUserService();
                // ToList forces the enumeration here, on the background thread, instead of later
                // when the UI binds the list.
                users = searchService.SearchUsers(searchKey).ToList();
            }

            return users;
        }

        /// <summary>
        /// Check if there is already a new search create by user. If it is already out-dated, ignore it.
        /// If it is the latest one, then update the UI accordingly.
        /// </summary>
        private void OnSearchFinished(IEnumerable<SearchedUserDataBindingDecorator> searchedUsers, StartSearchEventArgs arg)
        {
            // For example, typing "a" publishes time t1 and "ab" then publishes t2. If the "a"
            // search finishes last, t1 does not equal the stored t2, so its results are ignored.
            if (LatestSearchTimeStamp == arg.TimeStamp)
            {
                IsLoading = false;
                SearchContactsList.ItemsSource = searchedUsers;

                // When a non-empty key finds nothing, the prompt is shown again as the
                // empty-result indicator.
                if (searchedUsers == null || !searchedUsers.Any())
                {
                    //The search does not get any results
                    if (string.IsNullOrEmpty(arg.Key) == false)
                    {
                        IsPromptShow = true;
                    }
                    else
                    {
                        IsPromptShow = false;
                    }
                }
                else
                {
                    IsPromptShow = false;
                }

                OnPropertyChanged("AvailableCategories");
            }
        }

        /// <summary>
        /// Clear the search list
        /// </summary>
        public void Clear()
        {
            // Only the list is reset; IsLoading and the prompt keep their current state.
            SearchContactsList.ItemsSource = null;
        }

        private void OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Nothing happens if the selection is empty or is not a search result.
            if (SearchContactsList.SelectedItem is SearchedUserDataBindingDecorator)
            {
                var selectedUser = SearchContactsList.SelectedItem as SearchedUserDataBindingDecorator;
                
                var userCache = MonkeyDataCacheManager.GetUserDataCache(UserService.GetCurrentUserId());
                if (userCache != null)
                {
                    // Users are matched by UserId so the same user is not added to the cache
                    // twice. If the cache is null, the chat is still published.
                    var existingUser = userCache.Items.FirstOrDefault(u => u.UserId == selectedUser.User.UserId);
                    if (existingUser == null)
                    {
                        userCache.Add(selectedUser.User);
                    }
                }

                EventBase<ChatEvent, ChatEventArgs>.Instance.Publish(
                    new ChatEventArgs()
                    {
                        Conversation = ConversationFactory.CreateConversation(selectedUser.User),
                        IsVideoChat = false
                    });
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Called through CategoryMenuItemCommand. It returns true only when the contact is among
        /// the current results, the add request returns no message and, for a non-stranger, the
        /// category exists in the category cache. A non-empty message is shown as an error and
        /// yields false.
        /// </summary>
        private bool CommandAddContactFromSearch(string categoryId, string contactId)
        {
            if (!(SearchContactsList.ItemsSource is IEnumerable<SearchedUserDataBindingDecorator>))
            {
                return false;
            }

            var items = SearchContactsList.ItemsSource as IEnumerable<SearchedUserDataBindingDecorator>;
            var foundUser = items.FirstOrDefault(user => (user.User.UserId == contactId));
            if (foundUser == null)
            {
                return false;
            }

            // A null or empty message means the add succeeded.
            var message = UIUtility.AddContactFromSearch(categoryId, contactId);
            if (string.IsNullOrEmpty(message))
            {
                // A stranger becomes WaitToBeFriend after a successful request. Other relations
                // only check that the target category is known in the cache.
                if (foundUser.RelationWithMe == RelationWithMe.Stranger)
                {
                    foundUser.RelationWithMe = RelationWithMe.WaitToBeFriend;                    
                }
                else
                {
                    var categoryCache = MonkeyDataCacheManager.GetCategoryDataCache(UserService.GetCurrentUserId());
                    if (categoryCache == null)
                    {
                        return false;
                    }

                    var category = categoryCache.Get(categoryId, null);
                    if (category == null)
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                SmartMonkeyMessageBox.ShowErrorMessage(message, this);
                return false;
            }
        }
    }
}
