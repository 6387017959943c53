/*
 * Drives category editing for a user's cached category list through the WPF default collection
 * view of that list, used as an IEditableCollectionView: an edit is begun with
 * StartEditingCategory or AddCategory and ended by a commit method or RollbackChange. Each public
 * method first looks up the user's cache item and returns a neutral value when it or its category
 * cache is missing. Server category lists are merged through CacheSynchServerHelper. A static
 * flag, cleared by a two-second timer, lets callers mark category sync as paused, and categories
 * without an id are dropped at sign-in.
 */
namespace Autodesk.SmartMonkey.DB
{
    using Autodesk.SmartMonkey.Contract.DataContracts;
    using Autodesk.SmartMonkey.DBAPI;
    using Autodesk.SmartMonkey.Events;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Timers;
    using System.Windows.Data;
    using System.Collections;

    /// <summary>
    /// Manage data edit between UI and database.
    /// </summary>
    public static class CategoryEditingManager
    {
        /// <summary>
        /// Started by PauseSyncCategory; its first Elapsed, about 2000 ms later, clears
        /// s_pauseSyncCategory and stops the timer.
        /// </summary>
        private static Timer s_pauseSyncCategoryTimer;
        private static bool  s_pauseSyncCategory;

        /// <summary>
        /// A static constructor runs on first use of the class, so OnSignIn only receives sign-ins
        /// raised after some member here was first touched.
        /// </summary>
        static CategoryEditingManager()
        {
            s_pauseSyncCategoryTimer = new Timer(2000);
            s_pauseSyncCategoryTimer.Elapsed += PauseSyncCategoryTimer_Elapsed;
            SignInEvent.Instance.Subscribe(OnSignIn);
        }

        #region edit status processing
        /// <summary>
        /// Let the cached item goes into edit status.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="category"></param>
        public static void StartEditingCategory(string userId, CategoryDecorator category)
        {
            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (cacheItem == null || cacheItem.CategoryDataCache == null)
            {
                return;
            }

            var categoryList = cacheItem.CategoryDataCache.Items;
            // WPF returns one default view per collection, so every method here shares the same
            // edit state for a given user's Items list.
            var view = CollectionViewSource.GetDefaultView(categoryList) as IEditableCollectionView;
            // Makes category the view's CurrentEditItem, which the commit methods later read and
            // change.
            view.EditItem(category);
        }

        /// <summary>
        /// Roll back data to non-edit status. Discard all changes made by user
        /// </summary>
        /// <param name="userId"></param>
        public static void RollbackChange(string userId)
        {
            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (cacheItem == null || cacheItem.CategoryDataCache == null)
            {
                return;
            }

            var categoryList = cacheItem.CategoryDataCache.Items;
            var view = CollectionViewSource.GetDefaultView(categoryList) as IEditableCollectionView;
            // Discards the pending changes of whatever item the view is editing and ends that
            // edit.
            view.CancelEdit();
        }

        /// <summary>
        /// Commit the change of user input.
        /// </summary>
        public static void CommitNewCategoryChange(string userId, CategoryDTO categoryData)
        {
            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (cacheItem == null || cacheItem.CategoryDataCache == null)
            {
                return;
            }

            var categoryList = cacheItem.CategoryDataCache.Items;
            var view = CollectionViewSource.GetDefaultView(categoryList) as IEditableCollectionView;
            // With no open edit there is no CurrentEditItem to receive the DTO, so the call does
            // nothing.
            if (!view.IsEditingItem)
            {
                return;
            }

            CategoryDecorator categoryEdit = view.CurrentEditItem as CategoryDecorator;
            // Copies both name and id from the DTO before committing, so the edited item takes the
            // DTO's identity as well as its name.
            categoryEdit.CategoryName = categoryData.CategoryName;
            categoryEdit.CategoryId = categoryData.CategoryId;
            view.CommitEdit();
        }

        /// <summary>
        /// Commit the change of user input.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="newName"></param>
        public static void CommitRenameCategoryChange(string userId, string newName)
        {
            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (cacheItem == null || cacheItem.CategoryDataCache == null)
            {
                return;
            }

            var categoryList = cacheItem.CategoryDataCache.Items;
            var view = CollectionViewSource.GetDefaultView(categoryList) as IEditableCollectionView;
            CategoryDecorator categoryEdit = view.CurrentEditItem as CategoryDecorator;
            // Only the name is replaced; CategoryId keeps its value.
            categoryEdit.CategoryName = newName;
            view.CommitEdit();
        }
        #endregion

        /// <summary>
        /// Add new category with the default name (category + index).
        /// </summary>
        /// <returns>The new catagory been added.</returns>
        public static CategoryDecorator AddCategory(string userId, string catName)
        {
            CategoryDecorator retCategory = null;
            // Null or empty names return null without touching the list or the view.
            if (string.IsNullOrEmpty(catName))
            {
                return retCategory;
            }

            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (cacheItem == null || cacheItem.CategoryDataCache == null)
            {
                return retCategory;
            }

            var categoryList = cacheItem.CategoryDataCache.Items;

            // the catName must not be exists
            var dupcategory = categoryList.FirstOrDefault(c => c.CategoryName == catName);
            if (null != dupcategory)
            {
                // Appends the first free number starting at 2: with "Work" and "Work2" taken,
                // "Work2" is tried, then "Work3" is chosen. Matching uses ordinal, case-sensitive
                // ==.
                string tempName = catName;
                int idx = 1;
                do
                {
                    idx++;
                    tempName = catName + idx.ToString();
                } while (null != categoryList.FirstOrDefault(c => c.CategoryName == tempName));

                catName = tempName;
            }

            // finish name checking, insert it into the list
            var view = CollectionViewSource.GetDefaultView(categoryList) as IEditableCollectionView;
            // Any edit still open on the view is dropped before the new item is added.
            view.CancelEdit();
            // Index is the count before insertion: with three categories the new one gets 3.
            retCategory = new CategoryDecorator(catName, true, categoryList.Count);
            cacheItem.CategoryDataCache.Add(retCategory);

            // The new item stays in edit until a commit method or RollbackChange ends it.
            view.EditItem(retCategory);

            return retCategory;
        }

        /// <summary>
        /// Delete a given category
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public static bool DeleteCategory(string userId, CategoryDecorator category)
        {
            if (category == null)
            {
                return false;
            }

            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (cacheItem == null || cacheItem.CategoryDataCache == null)
            {
                return false;
            }
            // Affects only the in-memory list; false means the item was not in it.
            return cacheItem.CategoryDataCache.Remove(category);
        }

        /// <summary>
        /// Note the parameter order: userId comes last here, unlike the other methods. True only
        /// when a category with categoryId exists and its Contacts include contactId.
        /// </summary>
        public static bool IsInCategory(string categoryId, string contactId, string userId)
        {
            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (cacheItem == null || cacheItem.CategoryDataCache == null)
            {
                return false;
            }

            var categoryList = cacheItem.CategoryDataCache.Items;
            var category = categoryList.FirstOrDefault((c) => { return c.CategoryId == categoryId; });
            if (category == null)
            {
                return false;
            }

            var contact = category.Contacts.FirstOrDefault((m) => { return m.ContactId == contactId; });
            if (contact == null)
            {
                return false;
            }

            return true;
        }

        public static bool IsEditingCategory(string userId)
        {
            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (cacheItem == null || cacheItem.CategoryDataCache == null)
            {
                return false;
            }

            var masterList = cacheItem.CategoryDataCache.Items;
            var view = CollectionViewSource.GetDefaultView(masterList) as IEditableCollectionView;
            // Reads the view's edit state, which is separate from the IsEditing property that
            // GetEditingDefaultCategoryName and GetFirstEditingCategory test.
            return view.IsEditingItem;
        }

        /// <summary>
        /// Called by service thread. Here is called when get categories from server.
        /// </summary>
        /// <param name="categorysFromServer"></param>
        /// <returns></returns>
        public static bool UpdateCategoryList(string userId, IEnumerable<CategoryDTO> categorysFromServer)
        {
            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            // All three caches must exist, although only the category cache is passed on;
            // otherwise nothing is merged and false is returned.
            if (cacheItem == null || cacheItem.CategoryDataCache == null || cacheItem.ContactCache == null || cacheItem.UsersDataCache == null)
            {
                return false;
            }

            // sync server data
            CacheSynchServerHelper.SynchWithServer(cacheItem.CategoryDataCache, categorysFromServer, x => new CategoryDecorator(x), false);

            return true;
        }

        /// <summary>
        /// Check whether a category named catName exists that is not being edited.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="catName"></param>
        /// <returns></returns>
        public static bool IsCategoryExist(string userId, string catName)
        {
            if (string.IsNullOrEmpty(catName))
            {
                return false;
            }

            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (cacheItem == null || cacheItem.CategoryDataCache == null)
            {
                return false;
            }

            var categoryList = cacheItem.CategoryDataCache.Items;
            // Items with IsEditing set are skipped, so the category being named is not counted as
            // a duplicate of itself.
            var dupCategory = categoryList.FirstOrDefault((c) => { return c.CategoryName == catName && !c.IsEditing; });
            if (dupCategory != null)
                return true;

            return false;
        }

        public static string GetEditingDefaultCategoryName(string userId)
        {
            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (cacheItem == null || cacheItem.CategoryDataCache == null)
            {
                return "";
            }

            var categoryList = cacheItem.CategoryDataCache.Items;
            // Takes the first item in collection order whose IsEditing is set; an empty string
            // comes back when none is, or when the cache is missing.
            var view = categoryList.FirstOrDefault((c) => { return c.IsEditing; });
            if (view != null)
            {
                return view.CategoryName;
            }

            return "";
        }

        public static bool IsPauseSyncCategory()
        {
            return s_pauseSyncCategory;
        }
        public static void PauseSyncCategory()
        {
            // Sets the flag before starting the timer, so a reader sees the pause at once.
            s_pauseSyncCategory = true;
            s_pauseSyncCategoryTimer.Start();
        }

        public static CategoryDecorator GetFirstEditingCategory(string userId)
        {
            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (cacheItem == null || cacheItem.CategoryDataCache == null)
            {
                return null;
            }

            var masterList = cacheItem.CategoryDataCache.Items;
            // Walks in collection order, not Index order, and returns the first item whose
            // IsEditing is set.
            foreach (var cat in masterList)
            {
                if (cat.IsEditing)
                {
                    return cat;
                }
            }

            return null;
        }

        private static void OnSignIn(SignInEventArgs arg)
        {
            var cacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(arg.UserId);
            if (cacheItem == null || cacheItem.CategoryDataCache == null)
            {
                return;
            }

            var masterList = cacheItem.CategoryDataCache.Items;
            // ToList takes a snapshot, since removing from an ObservableCollection while
            // enumerating it directly throws InvalidOperationException.
            foreach (var cat in masterList.ToList())
            {
                // Categories with a null, empty or whitespace id are removed from the cache at
                // each sign-in.
                if (string.IsNullOrWhiteSpace(cat.CategoryId))
                {
                    masterList.Remove(cat);
                }
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread because no SynchronizingObject is set; stopping here
        /// makes each PauseSyncCategory yield a single expiry.
        /// </summary>
        private static void PauseSyncCategoryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (s_pauseSyncCategory)
            {
                s_pauseSyncCategory = false;
                s_pauseSyncCategoryTimer.Stop();
            }
        }
    }
}
