/*
 * Shows the signed-in user's contacts in two ways: as categories with member lists, and as online
 * and offline lists filtered from one contact cache. The control is its own DataContext and raises
 * PropertyChanged for the collection views built in InitialCategoryList, which runs on sign-in and
 * sign-out events. Mouse handlers store the contact and category under the pointer in
 * m_selectedContact and SelectedCategory, then attach one of four prebuilt context menus. Menu
 * clicks, and the delegates this control registers on static command classes, act on that shared
 * selection through RestfulAPI, CategoryEditingManager and MonkeyDataCacheManager. Category create
 * and rename are finished by a header-text callback on each category expander, so the callback
 * last bound decides which operation an edit commits. Search and add-contact requests swap which
 * panel is visible, and Clear swaps back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Prism.Commands;
using Autodesk.SmartMonkey;
using Autodesk.SmartMonkey.BinderCommand;
using Autodesk.SmartMonkey.BinderValueConverter;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.Utilities;
using Autodesk.SmartMonkey.ViewModels;

namespace Autodesk.UserControls
{
    public partial class ContactsPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to false. The drag-type handler sets it to true only while a ContactDecorator
        /// is being dragged, so XAML bound to it can react to a contact drag.
        /// </summary>
        public static readonly DependencyProperty IsDragingInProperty =
            DependencyProperty.Register(
            "IsDragingIn",
            typeof(bool),
            typeof(ContactsPanel),
            new FrameworkPropertyMetadata(false));
        #region Fields

        /// <summary>
        /// One converter instance is shared by every MultiBinding that GenerateCategoryMenuTag
        /// creates.
        /// </summary>
        private GeneralMultiConvertor m_multiBindingConvertor = new GeneralMultiConvertor();
        /// <summary>
        /// Container for the move submenu of the category member menu. Its ItemsSource and Tag are
        /// reset each time a contact row inside a category is clicked.
        /// </summary>
        private MenuItems toBeMovedCategoryMenuItems = new MenuItems();
        /// <summary>
        /// Container for the copy submenu of the category member menu. It is refilled the same way
        /// as the move container.
        /// </summary>
        private MenuItems toBeCopyedCategoryMenuItems = new MenuItems();
        /// <summary>
        /// Container for the add-to-category submenu of the status contact menu. It is refilled
        /// when a row in the online or offline list is right-clicked.
        /// </summary>
        private MenuItems toBeAddedCategoryMenuItems = new MenuItems();

        /// <summary>
        /// Contact last clicked, right-clicked, double-clicked or opened through a button. Every
        /// contact action (talk, email, delete, move, copy, remove) reads this field, so a handler
        /// must set it before the matching menu item runs.
        /// </summary>
        private SmartMonkey.DBAPI.ContactDecorator m_selectedContact;
        /// <summary>
        /// Backing field for SelectedCategory. Assign through the property so that the highlight
        /// moves with the selection.
        /// </summary>
        private SmartMonkey.DBAPI.CategoryDecorator m_selectedCategory;

        /// <summary>
        /// Built once in CreateContextMenu and reused. Handlers assign these menus to a row's
        /// ContextMenu rather than creating new ones.
        /// </summary>
        private ContextMenu m_statusContactMenu;
        private ContextMenu m_updateCategoryMenu;
        private ContextMenu m_addCategoryMenu;
        private ContextMenu m_categoryMemberMenu;
 
        /// <summary>
        /// Views over cache collections, replaced on each InitialCategoryList call. The online and
        /// offline views wrap the same contact items and differ only by filter.
        /// </summary>
        private ListCollectionView m_categories;
        private ListCollectionView m_onlineContacts;
        private ListCollectionView m_offlineContacts;
        /// <summary>
        /// True from the moment OnCreateNewCategory adds a placeholder until AddCategory finishes,
        /// on every path.
        /// </summary>
        private bool m_isCreatingNewCatagory = false;

        /// <summary>
        /// Holds the message shown after a removal leaves a contact in no other category.
        /// </summary>
        private string _lastOperationResult = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Bindings follow this view. The private setter notifies only when a different view
        /// instance is assigned, which happens each time InitialCategoryList finds a category
        /// cache.
        /// </summary>
        public ListCollectionView Categories
        {
            get
            {
                return m_categories;
            }
            private set
            {
                if (value != m_categories)
                {
                    m_categories = value;
                    NotifyPropertyChanged("Categories");
                }
            }
        }

        /// <summary>
        /// Stays null until InitialCategoryList finds a contact cache for the current user.
        /// </summary>
        public ListCollectionView OnlineContacts
        {
            get
            {
                if (m_onlineContacts == null)
                {
                    return null;
                }
                return m_onlineContacts;
            }
            private set
            {
                if (value != m_onlineContacts)
                {
                    m_onlineContacts = value;
                    NotifyPropertyChanged("OnlineContacts");
                }
            }
        }

        public ListCollectionView OfflineContacts
        {
            get
            {
                if (m_offlineContacts == null)
                {
                    return null;
                }
                return m_offlineContacts;
            }
            private set
            {
                if (value != m_offlineContacts)
                {
                    m_offlineContacts = value;
                    NotifyPropertyChanged("OfflineContacts");
                }
            }
        }

        /// <summary>
        /// The setter is private, so only the drag-type handler changes the value. Other code can
        /// only bind to it or read it.
        /// </summary>
        [Category("Common Properties")]
        public bool IsDragingIn
        {
            get
            {
                return (bool)GetValue(IsDragingInProperty);
            }
            private set
            {
                SetValue(IsDragingInProperty, value);
            }
        }

        /// <summary>
        /// Setting the same text twice in a row raises PropertyChanged only the first time, so a
        /// repeated message is not announced again.
        /// </summary>
        public string LastOperationResult
        {
            get { return _lastOperationResult; }
            set
            {
                if (value != _lastOperationResult)
                {
                    _lastOperationResult = value;
                    NotifyPropertyChanged("LastOperationResult");
                }
            }
        }

        /// <summary>
        /// Raises no PropertyChanged. The setter removes the highlight from the previous category
        /// and highlights the new one. Assigning null only clears the old highlight, and assigning
        /// the current category removes its highlight and then sets it again.
        /// </summary>
        public SmartMonkey.DBAPI.CategoryDecorator SelectedCategory
        {
            get 
            { 
                return m_selectedCategory; 
            }

            set
            {
                if (m_selectedCategory != null)
                {
                    ChangeCategoryHighlightedStatus(m_selectedCategory, false);
                }
                m_selectedCategory = value;
                ChangeCategoryHighlightedStatus(m_selectedCategory, true);
            }
        }

        /// <summary>
        /// Read by AddCategory to decide whether to open an editing session. It raises no change
        /// notification.
        /// </summary>
        public bool IsCreatingNewCategory
        {
            get
            {
                return m_isCreatingNewCatagory;
            }
            private set
            {
                m_isCreatingNewCatagory = value;
            }
        }

        /// <summary>
        /// Bound from XAML. Through NavigateBack it calls Clear, which returns from search results
        /// to the contacts panel.
        /// </summary>
        public ICommand NavigateBackCommand { get; private set; }

        #endregion

        #region Constructor
        /// <summary>
        /// The order matters. InitializeComponent must run first, because CreateContextMenu reads
        /// "MenuItemStyle" from the XAML resources, and the handlers below refer to named elements
        /// that XAML creates.
        /// </summary>
        public ContactsPanel()
        {
            InitializeComponent();
            CreateContextMenu();
            this.DataContext = this;
            //sometimes your setting of SelectedItem, 
            //even if you only use TwoWay bindings and such,
            //still fails to actually select the item on the UI.
            //To take care of this, make the UserName, Status, Category and online expander MouseLeftButtonDown
            OfflineFriendsList.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnOfflineFriendsListMouseLeftButtonDown), true);
            // The final true argument makes these handlers run even after an inner element has
            // already marked the mouse-down as handled, which is what lets the forced selection
            // happen.
            FriendsList.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnFriendsListMouseLeftButtonDown), true);
            // Static delegate hooks. Each assignment replaces any handler stored earlier, so the
            // ContactsPanel constructed most recently receives these callbacks.
            CategoryMenuItemCommand.MethodHandlerContactFromCategory = new CategoryMenuItemCommand.DelHandlerContactFromCategory(CommandHandlerContactFromCategory);
            // Drag-type changes, sign-in, sign-out and search start all arrive through shared
            // events that this instance subscribes to here.
            DragAndDropManager.OnDragTypeChanged += new EventHandler(DragAndDropManager_OnDragTypeChanged);
            SignInEvent.Instance.Subscribe(OnSignIn);
            SignOutEvent.Instance.Subscribe(OnSignOut);
            StartSearchEvent.Instance.Subscribe(OnSearchObjects);
            AddOperationMenuHeaderCommand.MethodAddOperationMenuHeader = new AddOperationMenuHeaderCommand.DelAddOperationMenuHeader(CommandAddOperationMenuHeader);
            NavigateBackCommand = new DelegateCommand(NavigateBack);
        }

        #endregion

        #region UI Asymmetric Drag and Drop
        /// <summary>
        /// The sender is the Type of the dragged data, not the dragged object. Only
        /// ContactDecorator sets the flag; any other type clears it, and a null sender also clears
        /// it because it casts to a null Type.
        /// </summary>
        private void DragAndDropManager_OnDragTypeChanged(object sender, EventArgs e)
        {
            var type = (Type)sender;
            if (type == typeof(ContactDecorator))
            {
                IsDragingIn = true;
            }
            else
            {
                IsDragingIn = false;
            }
        }
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Selects the first tab so that the category list is on screen before creation starts.
        /// OnCreateNewCategory ignores its arguments, so passing null is harmless.
        /// </summary>
        public void GoToCreateCategory()
        {
            tcContactsPanel.SelectedIndex = 0;
            OnCreateNewCategory(this, null);
        }

        #region Init
        /// <summary>
        /// Categories come from the cache of the given userId, but the online and offline lists
        /// come from the cache of the current user id. When a cache is missing, the matching views
        /// are left as they were.
        /// </summary>
        public void InitialCategoryList(string userId)
        {
            Autodesk.SmartMonkey.DB.CategoryDataCache categoryCache = MonkeyDataCacheManager.GetCategoryDataCache(userId);
            if (categoryCache != null)
            {
                Categories = new ListCollectionView(categoryCache.Items);
                // Categories are ordered by their Index property. Live sorting re-sorts the view
                // when an item's Index changes, without rebuilding the view.
                Categories.SortDescriptions.Add(new SortDescription("Index", ListSortDirection.Ascending));
                Categories.IsLiveSorting = true;
                ICollectionView view;
                foreach (var cat in categoryCache.Items)
                {
                    // Sorts the default view of each category's Contacts collection by user name.
                    // Any list bound directly to that collection uses this same default view and
                    // so shows the sorted order.
                    view = CollectionViewSource.GetDefaultView(cat.Contacts);
                    if (view != null)
                    {
                        view.SortDescriptions.Add(new SortDescription("User.UserName", ListSortDirection.Ascending));
                    }
                }
            }

            var contactCache = MonkeyDataCacheManager.GetContactCache(UserService.GetCurrentUserId());
            if (contactCache != null)
            {
                OnlineContacts = new ListCollectionView(contactCache.Items);
                OnlineContacts.Filter = OnlineMemberFilter;
                OnlineContacts.SortDescriptions.Add(new SortDescription("User.UserName", ListSortDirection.Ascending));
                // Live filtering only re-checks the properties listed here. When a contact's
                // User.OnlineStatus changes, the contact moves between the online and offline
                // views without a manual Refresh.
                OnlineContacts.LiveFilteringProperties.Add("User.OnlineStatus");
                OnlineContacts.IsLiveFiltering = true;

                OfflineContacts = new ListCollectionView(contactCache.Items);
                OfflineContacts.Filter = OfflineMemberFilter;
                OfflineContacts.SortDescriptions.Add(new SortDescription("User.UserName", ListSortDirection.Ascending));
                OfflineContacts.LiveFilteringProperties.Add("User.OnlineStatus");
                OfflineContacts.IsLiveFiltering = true;
            }
        }
        #endregion

        #region Context Menu

        /// <summary>
        /// Builds four menus. The status contact menu serves the online and offline lists. The
        /// category member menu serves contacts inside a category. The update category menu serves
        /// ordinary categories. The add category menu serves the fixed categories and the empty
        /// scroll area.
        /// </summary>
        private void CreateContextMenu()
        {
            m_statusContactMenu = new ContextMenu();
            m_statusContactMenu.ItemContainerStyle = (this.Resources["MenuItemStyle"] as Style);
            MenuItem talkMenu = new MenuItem();
            // Headers come from the resource strings. GetSpecificMenuItem and
            // CommandAddOperationMenuHeader later match items by comparing against these same
            // strings.
            talkMenu.Header = Autodesk.SmartMonkey.Resources.Resources.MenuHeaderGoToTalk;
            talkMenu.Icon = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/SmartMonkeyUI;component/Resources/Menu_Icon/message16.png"))
            };
            talkMenu.Click += (o, e) => { GoToTalkPage(); };
            m_statusContactMenu.Items.Add(talkMenu);
            MenuItem sendEmailMenu = new MenuItem();
            sendEmailMenu.Margin = new Thickness(2, 0, 0, 0);
            sendEmailMenu.Header = Autodesk.SmartMonkey.Resources.Resources.SendEmailMenuHeader;
            sendEmailMenu.Icon = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/SmartMonkeyUI;component/Resources/Menu_Icon/mail16.png"))
            };
            sendEmailMenu.Click += (o, e) => { SendEmailToContact(); };
            m_statusContactMenu.Items.Add(sendEmailMenu);
            MenuItem addFromStatusMenu = new MenuItem();
            addFromStatusMenu.Header = Autodesk.SmartMonkey.Resources.Resources.AddContactToCategoryCaption;
            // The submenu holds only the shared MenuItems container. Its entries appear once a
            // right-click handler sets the container's ItemsSource to the category list.
            addFromStatusMenu.Items.Add(toBeAddedCategoryMenuItems);
            m_statusContactMenu.Items.Add(addFromStatusMenu);
            MenuItem deleteFriend = new MenuItem();
            deleteFriend.Header = Autodesk.SmartMonkey.Resources.Resources.RemoveFromContactMenu;
            // Both delete items carry the same tag, so they are distinguishable only by the menu
            // they belong to.
            deleteFriend.Tag = Autodesk.SmartMonkey.Resources.Resources.DeleteFriendTag;
            deleteFriend.Click += OnDeleteFriend;
            deleteFriend.Icon = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/SmartMonkeyUI;component/Resources/Menu_Icon/RemoveContact-16.png"))
            };
            m_statusContactMenu.Items.Add(deleteFriend);

            // Shown for a contact row inside a category. It adds move, copy and
            // remove-from-category to the actions of the status menu.
            m_categoryMemberMenu = new ContextMenu();
            m_categoryMemberMenu.ItemContainerStyle = (this.Resources["MenuItemStyle"] as Style);
            MenuItem talkInMenu = new MenuItem();
            talkInMenu.Header = Autodesk.SmartMonkey.Resources.Resources.MenuHeaderGoToTalk;
            talkInMenu.Icon = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/SmartMonkeyUI;component/Resources/Menu_Icon/message16.png"))
            };
            talkInMenu.Click += (o, e) => { GoToTalkPage(); };
            m_categoryMemberMenu.Items.Add(talkInMenu);
            MenuItem sendEmailInMenu = new MenuItem();
            sendEmailInMenu.Header = Autodesk.SmartMonkey.Resources.Resources.SendEmailMenuHeader;
            sendEmailInMenu.Icon = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/SmartMonkeyUI;component/Resources/Menu_Icon/mail16.png"))
            };
            sendEmailInMenu.Click += (o, e) => { SendEmailToContact(); };
            m_categoryMemberMenu.Items.Add(sendEmailInMenu);
            MenuItem moveInMenu = new MenuItem();
            moveInMenu.Header = Autodesk.SmartMonkey.Resources.Resources.MoveContactMenu;
            moveInMenu.Items.Add(toBeMovedCategoryMenuItems);
            m_categoryMemberMenu.Items.Add(moveInMenu);
            MenuItem copyInMenu = new MenuItem();
            copyInMenu.Header = Autodesk.SmartMonkey.Resources.Resources.CopyContactMenu;
            // The copy item is found again by its header text in OnCategoryListMouseUp, where it
            // is hidden for the uncategorized category.
            copyInMenu.Items.Add(toBeCopyedCategoryMenuItems);
            m_categoryMemberMenu.Items.Add(copyInMenu);
            MenuItem removeFromCategory = new MenuItem();
            removeFromCategory.Header = Autodesk.SmartMonkey.Resources.Resources.RemoveFromCategoryMenu;
            removeFromCategory.Tag = Autodesk.SmartMonkey.Resources.Resources.RemoveFromCategoryMenu;
            removeFromCategory.Click += OnRemoveFromCategory;
            m_categoryMemberMenu.Items.Add(removeFromCategory);
            MenuItem deleteFriend1 = new MenuItem();
            deleteFriend1.Header = Autodesk.SmartMonkey.Resources.Resources.RemoveFromContactMenu;
            deleteFriend1.Tag = Autodesk.SmartMonkey.Resources.Resources.DeleteFriendTag;
            deleteFriend1.Icon = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/SmartMonkeyUI;component/Resources/Menu_Icon/RemoveContact-16.png"))
            };
            deleteFriend1.Click += OnDeleteFriend;
            m_categoryMemberMenu.Items.Add(deleteFriend1);

            // Offered on ordinary category rows: rename, delete, create and add contact.
            m_updateCategoryMenu = new ContextMenu();
            m_updateCategoryMenu.ItemContainerStyle = (this.Resources["MenuItemStyle"] as Style);

            MenuItem renameCurCategory = new MenuItem();
            renameCurCategory.Header = Autodesk.SmartMonkey.Resources.Resources.RenameCategoryMenu;
            renameCurCategory.Tag = Autodesk.SmartMonkey.Resources.Resources.RenameCategoryMenu;
            renameCurCategory.Click += OnRenameCurrentCategory;
            m_updateCategoryMenu.Items.Add(renameCurCategory);

            MenuItem deleteCurCategory = new MenuItem();
            deleteCurCategory.Header = Autodesk.SmartMonkey.Resources.Resources.DeleteCategoryMenu;
            deleteCurCategory.Tag = Autodesk.SmartMonkey.Resources.Resources.DeleteCategoryMenu;
            deleteCurCategory.Click += OnDeleteCategory;
            m_updateCategoryMenu.Items.Add(deleteCurCategory);

            MenuItem createCategory = new MenuItem();
            createCategory.Header = Autodesk.SmartMonkey.Resources.Resources.CreateCategoryMenu;
            createCategory.Tag = Autodesk.SmartMonkey.Resources.Resources.CreateCategoryMenu;
            createCategory.Click += OnCreateNewCategory;
            m_updateCategoryMenu.Items.Add(createCategory);

            MenuItem addCategoryContact = new MenuItem();
            addCategoryContact.Header = Autodesk.SmartMonkey.Resources.Resources.AddContactMenu;
            // Goes through the static header command rather than calling a panel method directly.
            // With this control's own handler registered, the AddContactMenu header ends in
            // showing the search panel.
            addCategoryContact.Click += (o, e) => 
            { 
                AddNewContactToCategory(Autodesk.SmartMonkey.Resources.Resources.AddContactMenu); 
            };
            m_updateCategoryMenu.Items.Add(addCategoryContact);


            // Offers only create and add contact. It is used for the empty scroll area and for the
            // listed fixed categories, so rename and delete are never offered there.
            m_addCategoryMenu = new ContextMenu();
            m_addCategoryMenu.ItemContainerStyle = (this.Resources["MenuItemStyle"] as Style);

            MenuItem createCategory1 = new MenuItem();
            createCategory1.Header = Autodesk.SmartMonkey.Resources.Resources.CreateCategoryMenu;
            createCategory1.Tag = Autodesk.SmartMonkey.Resources.Resources.CreateCategoryMenu;
            createCategory1.Click += OnCreateNewCategory;
            m_addCategoryMenu.Items.Add(createCategory1);

            // The variable is reused for a second, separate MenuItem. The first item stays in
            // m_updateCategoryMenu.
            addCategoryContact = new MenuItem();
            addCategoryContact.Header = Autodesk.SmartMonkey.Resources.Resources.AddContactMenu;
            addCategoryContact.Click += (o, e) =>
            {
                AddNewContactToCategory(Autodesk.SmartMonkey.Resources.Resources.AddContactMenu);
            };
            m_addCategoryMenu.Items.Add(addCategoryContact);
        }
        #endregion Context Menu

        #region Event Handler

        /// <summary>
        /// While any category is being edited, the scroll viewer has no context menu, so a
        /// right-click shows nothing. Otherwise it shows the add category menu.
        /// </summary>
        private void OnRightClickCategoryPanel(object sender, MouseButtonEventArgs e)
        {
            if (CategoryEditingManager.IsEditingCategory(UserService.GetCurrentUserId()))
            {
                categoryListScrollView.ContextMenu = null;
                return;
            }
            categoryListScrollView.ContextMenu = m_addCategoryMenu;
        }

        /// <summary>
        /// Hit-tests the pointer and walks up to the nearest ListBoxItem. That row is either a
        /// category or a contact inside a category's member list, and each case gets its own menu
        /// and selection state.
        /// </summary>
        private void OnCategoryListMouseUp(object sender, MouseButtonEventArgs e)
        {
            Point pntStartPostion = e.GetPosition(categoryList);
            object elemResult = categoryList.InputHitTest(pntStartPostion);
            if (elemResult != null)
            {
                ListBoxItem item = UIUtility.GetVisualParent<ListBoxItem>(elemResult);

                if (item != null)
                {
                    // While a category edit is in progress, the clicked row loses its menu and the
                    // selection is left unchanged.
                    if (CategoryEditingManager.IsEditingCategory(UserService.GetCurrentUserId()))
                    {
                        item.ContextMenu = null;
                        return;
                    }

                    // For a contact row this cast gives null. That clears the old category
                    // highlight, and the owning category is set again a few steps below.
                    SelectedCategory = (item.Content as SmartMonkey.DBAPI.CategoryDecorator);
                    if (SelectedCategory != null)
                    {
                        // Only the three category ids listed here get the add category menu. All
                        // other categories get the full update menu.
                        if (SelectedCategory.CategoryId == "E8BCC83E-7415-4115-92C6-A7C56760DD76" ||
                                SelectedCategory.CategoryId == "CF622917-CA58-4F4B-80E0-2D52A9276E8F" ||
                                SelectedCategory.CategoryId == "8DD1563B-87F5-4C94-8D77-BA66E8CBB17A")
                        {
                            item.ContextMenu = m_addCategoryMenu;
                        }
                        else
                        {
                            item.ContextMenu = m_updateCategoryMenu;
                        }
                    }
                    else
                    {
                        m_selectedContact = (item.Content as ContactDecorator);
                        if (m_selectedContact != null)
                        {
                            // The search starts from the visual parent so that it skips the
                            // contact's own ListBoxItem and reaches the row of the category that
                            // hosts the member list.
                            ListBoxItem parent = UIUtility.GetVisualParent<ListBoxItem>(VisualTreeHelper.GetParent(item));
                            if (parent != null)
                            {
                                if (parent.Content is CategoryDecorator)
                                {
                                    SelectedCategory = (parent.Content as SmartMonkey.DBAPI.CategoryDecorator);
                                }
                            }
                            // Must run after m_selectedContact is set, because the Tag binding
                            // captures that contact's user id at this moment.
                            GenerateCategoryMenuTag(toBeMovedCategoryMenuItems, CategoryMenuItemsEnvironment.MoveInCategory);
                            toBeMovedCategoryMenuItems.ItemsSource = categoryList.ItemsSource;


                            GenerateCategoryMenuTag(toBeCopyedCategoryMenuItems, CategoryMenuItemsEnvironment.CopyInCategory);
                            toBeCopyedCategoryMenuItems.ItemsSource = categoryList.ItemsSource;
                            // Hides the copy submenu when CategoryUtilities reports the current
                            // category as uncategorized, and shows it for every other category.
                            // Nothing changes when no owning category was found.
                            MenuItem copyInMenu = GetSpecificMenuItem(m_categoryMemberMenu, Autodesk.SmartMonkey.Resources.Resources.CopyContactMenu);
                            if (copyInMenu != null && SelectedCategory != null)
                            {
                                copyInMenu.Visibility = SmartMonkey.Utility.CategoryUtilities.IsUncategorizedCategory(SelectedCategory.CategoryId)
                                    ? Visibility.Collapsed : Visibility.Visible;

                            }

                            item.ContextMenu = m_categoryMemberMenu;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans only the top-level items and compares each MenuItem's Header text with the given
        /// string. It returns the first match, or null when none matches; entries that are not
        /// MenuItems are skipped.
        /// </summary>
        private MenuItem GetSpecificMenuItem(ContextMenu menu, string menuHeader)
        {
            ItemCollection menuItems = menu.Items;
            foreach (object o in menuItems)
            {
                MenuItem mi = o as MenuItem;

                if (mi != null && mi.Header.ToString() == menuHeader)
                {
                    return mi;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the container's Tag through a MultiBinding of two fixed sources: the selected
        /// contact's user id and the menu environment. The shared converter combines them. Because
        /// the sources are values captured now, this must be rerun whenever the selected contact
        /// changes.
        /// </summary>
        private void GenerateCategoryMenuTag(MenuItems categoryMenu, CategoryMenuItemsEnvironment environment)
        {
            MultiBinding mb = new MultiBinding();
            mb.Converter = m_multiBindingConvertor;
            mb.Bindings.Add(new Binding
            {
                Source = m_selectedContact.User.UserId
            });
            mb.Bindings.Add(new Binding
            {
                Source = environment
            });
            categoryMenu.SetBinding(MenuItems.TagProperty, mb);
        }

        /// <summary>
        /// Does nothing while another category is being edited. Otherwise it adds a placeholder
        /// category with the default name, selects it, brings it into view and makes header edits
        /// commit through AddCategory.
        /// </summary>
        private void OnCreateNewCategory(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CategoryEditingManager.IsEditingCategory(UserService.GetCurrentUserId()))
                {
                    return;
                }

                SelectedCategory = CategoryEditingManager.AddCategory(UserService.GetCurrentUserId(),
                    Autodesk.SmartMonkey.Resources.Resources.NewCategory);
                // Forces a layout pass so that the new row's container exists. Without it,
                // ScrollToBottom and BindTextChangedEvent would not yet see the new category's
                // row.
                categoryList.UpdateLayout();
                categoryListScrollView.ScrollToBottom();

                BindTextChangedEvent(AddCategory);
                // Set last. AddCategory reads this flag to open the editing session that this
                // method did not start.
                IsCreatingNewCategory = true;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message);
            }
        }

        /// <summary>
        /// Finds the expander of the selected category, makes its header edit commit through
        /// RenameCategory, and calls its textChangeMethod. It returns silently when there is no
        /// selection, container or expander.
        /// </summary>
        private void OnRenameCurrentCategory(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectedCategory == null)
                {
                    return;
                }

                ListBoxItem item = categoryList.ItemContainerGenerator.ContainerFromItem(SelectedCategory) as ListBoxItem;
                if (item == null)
                {
                    return;
                }

                MonkeyListExpander textBlock = UIUtility.FindChild<MonkeyListExpander>(item, "categoryListExpander");
                if (textBlock == null)
                {
                    return;
                }
                textBlock.OnFirstHeaderTextChanged = RenameCategory;

                if (textBlock.textChangeMethod != null)
                {
                    // The editing session starts only when the expander provides textChangeMethod.
                    // Otherwise only the callback has been changed.
                    textBlock.textChangeMethod(textBlock);

                    CategoryEditingManager.StartEditingCategory(UserService.GetCurrentUserId(), SelectedCategory);
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message);
            }
        }

        /// <summary>
        /// Deletes the selected category on the server first and updates local state only when the
        /// server reports success. A false result leaves everything unchanged and shows no message.
        /// </summary>
        private void OnDeleteCategory(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectedCategory == null)
                {
                    return;
                }

                bool isRemoveSingleContact = false;
                // Checked before the deletion, while the category is still in the list. If any
                // member belongs to no other category, a message reports that contacts moved to
                // uncategorized.
                foreach (var member in SelectedCategory.Contacts)
                {
                    if (IsContactOnlyInTargetCategory(member, SelectedCategory))
                    {
                        isRemoveSingleContact = true;
                        break;
                    }
                }

                if (RestfulAPI.DeleteCategory(SelectedCategory.CategoryId))
                {
                    CategoryEditingManager.DeleteCategory(UserService.GetCurrentUserId(), SelectedCategory);
                    categoryList.UpdateLayout();

                    if (isRemoveSingleContact)
                    {
                        LastOperationResult = Autodesk.SmartMonkey.Resources.Resources.MoveToUncategorized;
                    }
                    // The contacts cache is refreshed after every successful deletion, whether or
                    // not any member was left without a category.
                    MonkeyDataCacheManager.UpdateContacts(UserService.GetCurrentUserId());
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message);
            }
        }

        /// <summary>
        /// Callback for header edits while a new category is being created; originalName is not
        /// used. It opens the editing session if none is open, creates the category on the server,
        /// and commits it locally only when the server returns a category.
        /// </summary>
        private bool AddCategory(string originalName, string categoryName)
        {
            if (!CategoryEditingManager.IsEditingCategory(UserService.GetCurrentUserId()) && IsCreatingNewCategory)
            {
                CategoryEditingManager.StartEditingCategory(UserService.GetCurrentUserId(), SelectedCategory);
            }
            try
            {
                var newCategory = RestfulAPI.AddCategory(categoryName);
                // A null result from the server shows an error box and returns false, and nothing
                // is committed.
                if (newCategory == null)
                {
                    SmartMonkeyMessageBox.ShowErrorMessage(Autodesk.SmartMonkey.Resources.Resources.CategoryErrorWindowMessage, this);
                    return false;
                }

                CategoryEditingManager.CommitNewCategoryChange(UserService.GetCurrentUserId(), newCategory);

                return true;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message);
                return false;
            }
            finally
            {
                // Runs on success, failure and exception alike. Sync is paused and the creation
                // flag is cleared, so a failed attempt needs a new OnCreateNewCategory.
                CategoryEditingManager.PauseSyncCategory();
                IsCreatingNewCategory = false;
            }
        }

        /// <summary>
        /// Callback for header edits during a rename. It returns true only after the server accepts
        /// the new name and the change is committed. For example, renaming "A" to "A" rolls back
        /// and returns false.
        /// </summary>
        private bool RenameCategory(string originalName, string newName)
        {
            try
            {
                if (originalName == newName || SelectedCategory == null)
                {
                    CategoryEditingManager.RollbackChange(UserService.GetCurrentUserId());
                    return false;
                }

                // An invalid name restarts the edit on the same category and binds RenameCategory
                // to every realized expander again, so the user can correct the name in place.
                if (!ValidateCategoryName(newName))
                {
                    OnRenameCurrentCategory(null, null);
                    BindTextChangedEvent(RenameCategory);
                    return false;
                }

                if (RestfulAPI.RenameCategory(SelectedCategory.CategoryId, newName))
                {
                    CategoryEditingManager.CommitRenameCategoryChange(UserService.GetCurrentUserId(), newName);
                    categoryList.UpdateLayout();
                    return true;
                }
                else
                {
                    // A server failure shows an error box and reopens editing in the same way as a
                    // rejected name.
                    SmartMonkeyMessageBox.ShowErrorMessage(Autodesk.SmartMonkey.Resources.Resources.CategoryErrorWindowMessage, this);

                    OnRenameCurrentCategory(null, null);
                    BindTextChangedEvent(RenameCategory);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Walks the category rows by index and sets the given callback on each row's expander.
        /// Rows whose container is not realized return null and are skipped, so only rows that have
        /// containers receive the callback.
        /// </summary>
        private void BindTextChangedEvent(MonkeyListExpander.OnFirstHeaderTextChangedDel textChangedDel)
        {
            int index = 0;
            int totalCount = categoryList.Items.Count;
            while (index < totalCount)
            {
                ListBoxItem listBoxItem = categoryList.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                if (listBoxItem != null)
                {
                    MonkeyListExpander listExpander = UIUtility.FindChild<MonkeyListExpander>(listBoxItem, "categoryListExpander");
                    if (listExpander != null)
                    {
                        listExpander.OnFirstHeaderTextChanged = textChangedDel;
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Rejects blank names first; for example, "   " trims to empty and shows the empty-name
        /// message. Then it rejects names with invalid characters, and that message ends with the
        /// characters *, / and \.
        /// </summary>
        private bool ValidateCategoryName(string categoryName)
        {
            if (categoryName.Trim() == string.Empty)
            {
                SmartMonkeyMessageBox.ShowErrorMessage(Autodesk.SmartMonkey.Resources.Resources.CategoryNameEmptyMessage, this);
                return false;
            }

            if (SmartMonkey.Utility.CommonUtilities.IsContainInvalidCharacters(categoryName))
            {
                SmartMonkeyMessageBox.ShowErrorMessage(Autodesk.SmartMonkey.Resources.Resources.CategoryContainsInvalidCharacters + @"*/\", this);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Invoked by CategoryMenuItemCommand when a category is picked from the move or copy
        /// submenu. It moves or copies m_selectedContact from SelectedCategory to the target found
        /// by id in the current user's cache.
        /// </summary>
        private bool CommandHandlerContactFromCategory(string categoryId, bool forCopy)
        {
            try
            {
                var categoryCache = MonkeyDataCacheManager.GetCategoryDataCache(UserService.GetCurrentUserId());
                if (categoryCache == null)
                {
                    // Returns false without changing anything when the cache, the selected contact
                    // or the target category is missing. An exception is logged and also gives
                    // false.
                    return false;
                }

                if (m_selectedContact == null)
                {
                    return false;
                }

                var targetCategory = categoryCache.Get(categoryId, null);
                if (targetCategory == null)
                {
                    return false;
                }

                return UIUtility.MoveContactToOtherCategory(m_selectedContact, SelectedCategory, targetCategory, forCopy);
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes the selected contact on the server. Only on success does it reset that contact's
        /// unread count to zero, publish RemoveContactEvent and refresh the contacts cache; a
        /// failure does nothing and shows no message.
        /// </summary>
        private void OnDeleteFriend(object sender, RoutedEventArgs e)
        {
            if (m_selectedContact != null && RestfulAPI.DeleteContact(m_selectedContact.User.UserId))
            {
                MonkeyDataCacheManager.GetUnreadMessageCache(UserService.GetCurrentUserId())[m_selectedContact.User.UserId] = 0;
                RemoveContactEvent.Instance.Publish(new RemoveContactEventArgs
                {
                    UserId = UserService.GetCurrentUserId(),
                    ContactId = m_selectedContact.User.UserId
                });
                MonkeyDataCacheManager.UpdateContacts(UserService.GetCurrentUserId());
            }
        }

        /// <summary>
        /// Needs both a selected contact and a selected category. The server removal must succeed
        /// before the contact is taken out of the local collection.
        /// </summary>
        private void OnRemoveFromCategory(object sender, RoutedEventArgs e)
        {
            if (m_selectedContact == null || SelectedCategory == null)
            {
                return;
            }

            // Computed before the removal, because afterwards the contact would no longer be in
            // the target category.
            bool isRemoveSingleContact = IsContactOnlyInTargetCategory(m_selectedContact, SelectedCategory);

            var res = RestfulAPI.RemoveContactFromCategory(m_selectedContact.User.UserId, SelectedCategory.CategoryId);
            if (!res)
            {
                SmartMonkeyMessageBox.ShowErrorMessage(Autodesk.SmartMonkey.Resources.Resources.RemoveContactFromCategoryErrorMessage, this);
                return;
            }

            SelectedCategory.Contacts.Remove(m_selectedContact);

            if (isRemoveSingleContact)
            {
                LastOperationResult = Autodesk.SmartMonkey.Resources.Resources.MoveToUncategorized;
            }
            MonkeyDataCacheManager.UpdateContacts(UserService.GetCurrentUserId());
        }

        /// <summary>
        /// Returns true when no category other than the target, compared by id, contains the
        /// contact. Example: with categories A and B, a contact only in A and target A gives true;
        /// a contact in both A and B gives false. It returns false when the source collection is
        /// not an IEnumerable of CategoryDecorator.
        /// </summary>
        private bool IsContactOnlyInTargetCategory(ContactDecorator contact, CategoryDecorator targetCategory)
        {
            var categoryList = Categories.SourceCollection as IEnumerable<CategoryDecorator>;
            if (categoryList == null)
            {
                return false;
            }

            foreach (var cat in categoryList)
            {
                if (cat.CategoryId != targetCategory.CategoryId)
                {
                    if (cat.Contacts.Contains(contact))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// On a right-click in the online list, attaches the status menu to the clicked row, points
        /// the add submenu at the categories, and rebinds its Tag after storing the contact.
        /// </summary>
        private void OnFriendsListMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point pntStartPostion = e.GetPosition(FriendsList);

            object elemResult = FriendsList.InputHitTest(pntStartPostion);

            if (elemResult != null)
            {
                ListBoxItem item = UIUtility.GetVisualParent<ListBoxItem>(elemResult);
                if (item != null)
                {
                    item.ContextMenu = m_statusContactMenu;
                    toBeAddedCategoryMenuItems.ItemsSource = categoryList.ItemsSource;
                    m_selectedContact = (item.Content as SmartMonkey.DBAPI.ContactDecorator);
                    GenerateCategoryMenuTag(toBeAddedCategoryMenuItems, CategoryMenuItemsEnvironment.AddFromStatus);
                }
            }
        }

        private void OnAddNewContact(object sender, RoutedEventArgs e)
        {
            AddNewContactToCategory(Autodesk.SmartMonkey.Resources.Resources.AddContactMenu);
        }

        /// <summary>
        /// Selects the clicked row itself, because the constructor registered this handler to force
        /// the selection even when an inner element has handled the click.
        /// </summary>
        private void OnFriendsListMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pntStartPostion = e.GetPosition(FriendsList);
            object elemResult = FriendsList.InputHitTest(pntStartPostion);
            if (elemResult != null)
            {
                ListBoxItem item = UIUtility.GetVisualParent<ListBoxItem>(elemResult);
                if (item == null)
                {
                    return;
                }
                FriendsList.SelectedItem = item.Content;
            }
        }

        private void OnOfflineFriendsListMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pntStartPostion = e.GetPosition(OfflineFriendsList);
            object elemResult = OfflineFriendsList.InputHitTest(pntStartPostion);
            if (elemResult != null)
            {
                ListBoxItem item = UIUtility.GetVisualParent<ListBoxItem>(elemResult);
                if (item == null)
                {
                    return;
                }
                OfflineFriendsList.SelectedItem = item.Content;
            }
        }

        /// <summary>
        /// Stores the double-clicked contact for any button, but opens the chat only for the left
        /// button.
        /// </summary>
        private void OnContactDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var expander = sender as UserExpander;
            if (expander == null)
            {
                return;
            }

            m_selectedContact = expander.DataContext as ContactDecorator;
            if (e.ChangedButton == MouseButton.Left)
            {
                GoToTalkPage();
            }
        }

        /// <summary>
        /// Does the same as the online-list handler, but for the offline list.
        /// </summary>
        private void OnOfflineFriendsListMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point pntStartPostion = e.GetPosition(OfflineFriendsList);

            object elemResult = OfflineFriendsList.InputHitTest(pntStartPostion);

            if (elemResult != null)
            {
                ListBoxItem item = UIUtility.GetVisualParent<ListBoxItem>(elemResult);
                if (item != null)
                {
                    item.ContextMenu = m_statusContactMenu;
                    toBeAddedCategoryMenuItems.ItemsSource = categoryList.ItemsSource;
                    m_selectedContact = (item.Content as SmartMonkey.DBAPI.ContactDecorator);
                    GenerateCategoryMenuTag(toBeAddedCategoryMenuItems, CategoryMenuItemsEnvironment.AddFromStatus);
                }
            }   
        }

        /// <summary>
        /// Buttons inside a contact template carry their contact as DataContext, so this stores
        /// that contact and then opens the chat.
        /// </summary>
        private void OnPrivateChatClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }

            m_selectedContact = button.DataContext as ContactDecorator;
            GoToTalkPage();
        }

        private void OnSendEmailClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }

            // A DataContext that is not a ContactDecorator leaves the field null, and
            // SendEmailToContact then returns without sending.
            m_selectedContact = button.DataContext as ContactDecorator;
            try
            {
                SendEmailToContact();
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, "Failed to add friend." + ex.ToString());
            }
        }

        /// <summary>
        /// Publishes a ChatEvent with a conversation for the selected contact's user. Every call in
        /// this class uses the default, so IsVideoChat is false; with no contact selected, nothing
        /// is published.
        /// </summary>
        private void GoToTalkPage(bool forVideoChat = false)
        {
            if(m_selectedContact == null)
            {
                return;
            }

            ChatEvent.Instance.Publish(new ChatEventArgs
            {
                Conversation = ConversationFactory.CreateConversation(m_selectedContact.User),
                IsVideoChat = forVideoChat
            });
        }

        private void SendEmailToContact()
        {
            // No email is sent when no contact is selected, or when the selected contact is the
            // current user.
            if (m_selectedContact == null ||
                m_selectedContact.User.UserId == UserService.GetCurrentUserId())
            {
                return;
            }

            EmailSender.Instance.SendEmailWithAlert(m_selectedContact.User.EmailAddress, this);
        }

        /// <summary>
        /// Passes the header to whatever delegate is registered on AddOperationMenuHeaderCommand.
        /// With no delegate registered, the request is dropped.
        /// </summary>
        private void AddNewContactToCategory(string menuHeader)
        {
            if (AddOperationMenuHeaderCommand.MethodAddOperationMenuHeader != null)
            {
                AddOperationMenuHeaderCommand.MethodAddOperationMenuHeader(menuHeader);
            }
        }

        /// <summary>
        /// Keeps at most one contact selected across all the lists. Selecting in the online or
        /// offline list clears the other one. Selecting in a category member list clears every
        /// other member list whose selected contact has a different user id.
        /// </summary>
        private void OnFriendsListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var list = sender as ListBox;
                if (e.AddedItems.Count < 1)
                {
                    return;
                }
                var contact = e.AddedItems[0] as ContactDecorator;
                if (contact == null || list == null)
                {
                    return;
                }

                // The online and offline lists are told apart by their parent expander's header
                // text. A list without an expander parent is treated as a category member list.
                var expander = list.Parent as MonkeyListExpander;
                if (expander != null)
                {
                    if (expander.FirstHeader == Autodesk.SmartMonkey.Resources.Resources.OffLineExpanderHeader)
                    {
                        FriendsList.UnselectAll();
                    }
                    else if (expander.FirstHeader == Autodesk.SmartMonkey.Resources.Resources.OnLineExpanderHeader)
                    {
                        OfflineFriendsList.UnselectAll();
                    }
                }
                else
                {
                    for (int i = 0; i < categoryList.Items.Count; ++i)
                    {
                        ListBoxItem myListBoxItem = (ListBoxItem)(categoryList.ItemContainerGenerator.ContainerFromIndex(i));
                        if (myListBoxItem != null)
                        {
                            // Assumes the first visual child of each category container is a
                            // Border holding a ContentPresenter, and looks up "categoryMemberList"
                            // in that presenter's template. A failed cast throws, and the catch
                            // below logs it.
                            Border brd = (Border)VisualTreeHelper.GetChild(myListBoxItem, 0);
                            if (brd != null)
                            {
                                var content = brd.Child as ContentPresenter;
                                if (content != null)
                                {
                                    ListBox memberList = (ListBox)content.ContentTemplate.FindName("categoryMemberList", content);
                                    if (memberList != null && memberList.SelectedItem != null)
                                    {
                                        var selectedContact = memberList.SelectedItem as ContactDecorator;
                                        if (selectedContact != null && selectedContact.User.UserId != contact.User.UserId)
                                        {
                                            memberList.UnselectAll();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message, ex);
            }
        }

        private void OnOfflineExpanderMouseDown(object sender, MouseButtonEventArgs e)
        {
            offlineExpander.IsExpanded = !offlineExpander.IsExpanded;
        }

        private void OnOnLineExpanderMouseDown(object sender, MouseButtonEventArgs e)
        {
            onLineExpander.IsExpanded = !onLineExpander.IsExpanded;
        }

        /// <summary>
        /// Marking the request handled stops a selected or focused list item from scrolling its
        /// enclosing ScrollViewer.
        /// </summary>
        private void ListBoxItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }


        #endregion

        #region Subscribed Event

        /// <summary>
        /// A sign-in with an empty user id is ignored, and the views keep their previous contents.
        /// </summary>
        private void OnSignIn(SignInEventArgs arg)
        {
            if (!string.IsNullOrEmpty(arg.UserId))
            {
                InitialCategoryList(arg.UserId);
            }
        }

        /// <summary>
        /// Rebuilds the views for whatever id UserService returns after sign-out. Where no cache
        /// exists, the old views stay.
        /// </summary>
        private void OnSignOut(SignOutEventArgs arg)
        {
            InitialCategoryList(UserService.GetCurrentUserId());
        }

        #endregion

        #region Local Event

        /// <summary>
        /// A left click on a category expander both selects that category, which moves the
        /// highlight, and toggles whether it is expanded.
        /// </summary>
        private void OnCategoryMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var expander = e.Source as MonkeyListExpander;
                if (expander == null)
                {
                    return;
                }

                SelectedCategory = expander.Content as CategoryDecorator;
                expander.IsExpanded = !expander.IsExpanded;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message);
            }
        }

        private void OnUserMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var expander = e.Source as UserExpander;
                if (expander == null)
                {
                    return;
                }

                m_selectedContact = expander.Content as ContactDecorator;
                expander.IsExpanded = !expander.IsExpanded;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message);
            }
        }

        /// <summary>
        /// A contact that is Available or Away counts as online. A status other than these and
        /// Offline puts the contact in neither list.
        /// </summary>
        private bool OnlineMemberFilter(object item)
        {
            var contact = item as ContactDecorator;
            return contact != null &&
                    (contact.User.OnlineStatus == global::SmartMonkey.Common.UserOnlineStatus.Available ||
                    contact.User.OnlineStatus == global::SmartMonkey.Common.UserOnlineStatus.Away);
        }

        /// <summary>
        /// Only Offline counts here. Items that are not ContactDecorator are excluded from both
        /// views.
        /// </summary>
        private bool OfflineMemberFilter(object item)
        {
            var contact = item as ContactDecorator;
            return contact != null &&
                    (contact.User.OnlineStatus == global::SmartMonkey.Common.UserOnlineStatus.Offline);
        }

        #endregion

        #region Helper Functions
        /// <summary>
        /// Sets IsHighlighted on the category's expander. It does nothing when the category is
        /// null, has no realized container, or has no "categoryListExpander" child.
        /// </summary>
        private void ChangeCategoryHighlightedStatus(SmartMonkey.DBAPI.CategoryDecorator targetCategory, bool isHighlighted)
        {
            if (targetCategory == null)
            {
                return;
            }

            ListBoxItem container = (ListBoxItem)categoryList.ItemContainerGenerator.ContainerFromItem(targetCategory);
            if (container == null)
            {
                return;
            }

            MonkeyListExpander textBlock = UIUtility.FindChild<MonkeyListExpander>(container, "categoryListExpander");
            if (textBlock == null)
            {
                return;
            }

            textBlock.IsHighlighted = isHighlighted;
        }
        #endregion

        #region Search

        /// <summary>
        /// A key that is not blank switches to the search panel. A blank key leaves the panel
        /// visibility as it is, but is still passed on to the search panel.
        /// </summary>
        private void OnSearchObjects(StartSearchEventArgs arg)
        {
            if (arg == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(arg.Key))
            {
                searchContactsPanel.Visibility = System.Windows.Visibility.Visible;
                contactsPanel.Visibility = System.Windows.Visibility.Collapsed;
            }

            searchContactsPanel.OnSearch(arg);
        }

        #endregion

        #region MainWindow.CommandManageical

        /// <summary>
        /// Handles the header strings sent through AddOperationMenuHeaderCommand. Add contact opens
        /// the search panel and focuses its input; create category shows the contacts panel and
        /// starts creation. Any other header returns false.
        /// </summary>
        private bool CommandAddOperationMenuHeader(string header)
        {
            if (Autodesk.SmartMonkey.Resources.Resources.AddContactMenu == header)
            {
                searchContactsPanel.Visibility = System.Windows.Visibility.Visible;
                contactsPanel.Visibility = System.Windows.Visibility.Collapsed;
                searchPanel.SetFocusForInput();
                return true;
            }
            else if (Autodesk.SmartMonkey.Resources.Resources.CreateCategoryMenu == header)
            {
                contactsPanel.Visibility = System.Windows.Visibility.Visible;
                GoToCreateCategory();
                return true;
            }

            return false;
        }

        #endregion

        #region Back To Main Panel

        private void NavigateBack()
        {
            Clear();
        }

        /// <summary>
        /// Empties the search box and search results, then shows the contacts panel again in place
        /// of the search panel.
        /// </summary>
        public void Clear()
        {
            searchPanel.ClearSearchBox();
            searchContactsPanel.Clear();
            searchContactsPanel.Visibility = System.Windows.Visibility.Collapsed;
            contactsPanel.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion
    }
}
