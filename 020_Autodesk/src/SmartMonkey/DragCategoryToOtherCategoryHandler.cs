/*
 * Handles dropping a category onto another category row in a list box of categories by reordering:
 * the server is asked to move the category first, and only on success is the current user's cached
 * category list reordered inside a deferred refresh of the source view. CreateDragDropHandler
 * accepts the drag only when both sides are list boxes bound to views over
 * ObservableCollection<CategoryDecorator>, and otherwise returns null. Because GetDragDropHandler
 * tries the contact handler first, this handler is reached only when that one declines.
 */
namespace Autodesk.SmartMonkey
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Autodesk.SmartMonkey.DB;
    using Autodesk.SmartMonkey.DBAPI;
    using Autodesk.SmartMonkey.Utility;

    /// <summary>
    /// The drag category to other category handler
    /// </summary>
    internal class DragCategoryToOtherCategoryHandler : DragDropHandler
    {
        /// <summary>
        /// The source Control
        /// </summary>
        private ListBox m_sourceControl;

        /// <summary>
        /// The target control
        /// </summary>
        private ListBox m_targetControl;

        /// <summary>
        /// The source control data
        /// </summary>
        private ObservableCollection<CategoryDecorator> m_sourceControlData;

        /// <summary>
        /// The view
        /// </summary>
        private ICollectionView m_view;

        /// <summary>
        /// The target control data
        /// </summary>
        private ObservableCollection<CategoryDecorator> m_targetControlData;

        /// <summary>
        /// Initializes a new instance of the <see cref="DragCategoryToOtherCategoryHandler" /> class.
        /// </summary>
        /// <param name="sourceControl">the source control</param>
        /// <param name="sourceControlData">the source control data</param>
        /// <param name="targetControl">the target control data</param>
        /// <param name="targetControlData">the target control data</param>
        /// <param name="view">the view instance</param>
        private DragCategoryToOtherCategoryHandler(
            ListBox sourceControl,
            ObservableCollection<CategoryDecorator> sourceControlData,
            ListBox targetControl,
            ObservableCollection<CategoryDecorator> targetControlData,
            ICollectionView view)
        {
            // DoDragDrop uses the target list box to find the drop row and the view to commit
            // pending edits and batch the refresh.
            this.m_sourceControl = sourceControl;
            this.m_targetControl = targetControl;
            this.m_sourceControlData = sourceControlData;
            this.m_targetControlData = targetControlData;
            this.m_view = view;
        }

        /// <summary>
        /// create the DragCategoryToOtherCategoryHandler instance
        /// </summary>
        /// <param name="sourceControl">the source control</param>
        /// <param name="sourceControlData">the source control data</param>
        /// <param name="targetControl">the target control data</param>
        /// <param name="targetControlData">the target control data</param>
        /// <param name="e">the parameter value</param>
        /// <returns>the DragCategoryToOtherCategoryHandler instance</returns>
        public static DragDropHandler CreateDragDropHandler(
            Control sourceControl,
            object sourceControlData,
            Control targetControl,
            object targetControlData,
            DragEventArgs e)
        {
            // Each failed check returns null instead of throwing, which tells GetDragDropHandler
            // that this handler does not apply.
            if (sourceControl == null || sourceControlData == null || targetControl == null || targetControlData == null)
            {
                return null;
            }

            // The bound data is expected to be a collection view rather than the list itself, and
            // the underlying ObservableCollection is reached through SourceCollection, so a list
            // bound directly, such as a contact list, fails here.
            ICollectionView sourceView = sourceControlData as ICollectionView;
            ObservableCollection<CategoryDecorator> sourceCategoryList = null;
            if (sourceView != null)
            {
                 sourceCategoryList = sourceView.SourceCollection as ObservableCollection<CategoryDecorator>;
            }
           
            if (sourceCategoryList == null)
            {
                return null;
            }

            ListBox sourceListBox = sourceControl as ListBox;
            if (sourceListBox == null)
            {
                return null;
            }
            ICollectionView targetView = targetControlData as ICollectionView;
            ObservableCollection<CategoryDecorator> targetCategoryList = null;
            if (targetView != null)
            {
                targetCategoryList = targetView.SourceCollection as ObservableCollection<CategoryDecorator>;
            }

            if (targetCategoryList == null)
            {
                return null;
            }

            ListBox targetListBox = targetControl as ListBox;
            if (targetListBox == null)
            {
                return null;
            }

            // The source view, not the target view, is stored, and DoDragDrop commits edits and
            // defers refresh on that view.
            return new DragCategoryToOtherCategoryHandler(
                sourceListBox, sourceCategoryList, targetListBox, targetCategoryList, sourceView);
        }

        /// <summary>
        /// Handles the drag drop.
        /// </summary>
        /// <param name="e">The <see cref="DragEventArgs" /> instance containing the event data.</param>
        public override void DoDragDrop(DragEventArgs e)
        {
            // Anything other than a category on the drag data, such as a dragged contact, ends the
            // drop with no change.
            object data = e.Data.GetData(DragAndDropManager.DragType);
            if (!(data is CategoryDecorator))
            {
                return;
            }

            CategoryDecorator srcCategory = (CategoryDecorator)data;

            // A negative index means the mouse is not over any row of the target list, so there is
            // no category to move onto.
            int itemIndex = UIUtility.GetListBoxItemOnMousePos(this.m_targetControl);
            if (itemIndex < 0)
            {
                return;
            }

            // Items is indexed by the row under the mouse, and the cast throws if that row holds
            // something other than a CategoryDecorator.
            CategoryDecorator dstItem = (CategoryDecorator)this.m_targetControl.Items[itemIndex];
            if (dstItem == null)
            {
                return;
            }

            // The server move goes first so the local list is only reordered once the server has
            // accepted it, and a failed call leaves the cache untouched.
            bool isSucess = RestfulAPI.MoveCategory(srcCategory.CategoryId, dstItem.CategoryId, true);
            if (!isSucess)
            {
                return;
            }

            //update local cache
            try
            {
                MonkeyDataCacheItem cacheItem =
                    MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(UserService.GetCurrentUserId());

                if (cacheItem != null && cacheItem.CategoryDataCache != null)
                {
                    // A collection view with an unfinished add or edit refuses DeferRefresh and
                    // Refresh with an InvalidOperationException, so those are committed before the
                    // refresh is deferred.
                    IEditableCollectionView editableView = this.m_view as IEditableCollectionView;
                    if (editableView != null)
                    {
                        if (editableView.IsAddingNew)
                        {
                            editableView.CommitNew();
                        }

                        if (editableView.IsEditingItem)
                        {
                            editableView.CommitEdit();
                        }
                    }

                    // Disposing the DeferRefresh token refreshes the view once, after the move has
                    // been made.
                    using (this.m_view.DeferRefresh())
                    {
                        // The index is the drop row's position in the target list, so dropping
                        // onto the third row passes 2 and the dragged category takes that position
                        // in the cache.
                        cacheItem.CategoryDataCache.Move(srcCategory, itemIndex);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures while updating the cache are logged as warnings and swallowed, and the
                // server-side move already made is not undone.
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }
        }
    }
}
