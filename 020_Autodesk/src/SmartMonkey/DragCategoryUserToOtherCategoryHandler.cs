/*
 * Handles dropping a contact onto another category, from one category's contact list either onto
 * another contact list or onto a row of the category list. CreateDragDropHandler maps each list
 * back to its category by finding the cached category whose Contacts is that same collection
 * object. It declines with null when either side has no category or both are the same category.
 * DoDragDrop then adds the contact to the target on the server and locally, and, unless Ctrl is
 * held, removes it from the source the same way, so Ctrl makes a copy and a plain drop a move.
 */
namespace Autodesk.SmartMonkey
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Autodesk.SmartMonkey.DB;
    using Autodesk.SmartMonkey.DBAPI;

    /// <summary>
    /// The drag category user to other category handler
    /// </summary>
    internal class DragCategoryUserToOtherCategoryHandler : DragDropHandler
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
        private ObservableCollection<ContactDecorator> m_sourceControlData;

        /// <summary>
        /// The target control data
        /// </summary>
        private ObservableCollection<ContactDecorator> m_targetControlData;

        /// <summary>
        /// The source category
        /// </summary>
        private CategoryDecorator m_sourceCategory;

        /// <summary>
        /// The target category
        /// </summary>
        private CategoryDecorator m_targetCategory;

        /// <summary>
        /// Initializes a new instance of the <see cref="DragCategoryUserToOtherCategoryHandler" /> class.
        /// </summary>
        /// <param name="sourceControl">the source control</param>
        /// <param name="sourceControlData">the source control data</param>
        /// <param name="sourceCategory">the source category</param>
        /// <param name="targetControl">the target control data</param>
        /// <param name="targetControlData">the target control data</param>
        /// <param name="targetCategory">the target category</param>
        private DragCategoryUserToOtherCategoryHandler(
            ListBox sourceControl,
            ObservableCollection<ContactDecorator> sourceControlData,
            CategoryDecorator sourceCategory,
            ListBox targetControl,
            ObservableCollection<ContactDecorator> targetControlData,
            CategoryDecorator targetCategory)
        {
            // The source contact list is the same collection object as the source category's
            // Contacts, since the factory matched the category by that reference.
            this.m_sourceControl = sourceControl;
            this.m_targetControl = targetControl;
            this.m_sourceControlData = sourceControlData;
            this.m_targetControlData = targetControlData;
            this.m_sourceCategory = sourceCategory;
            this.m_targetCategory = targetCategory;
        }

        /// <summary>
        /// create the drag drop handler
        /// </summary>
        /// <param name="sourceControl">the source control</param>
        /// <param name="sourceControlData">the source control data</param>
        /// <param name="targetControl">the target control data</param>
        /// <param name="targetControlData">the target control data</param>
        /// <param name="e">the parameter value</param>
        /// <returns>the drag drop handler</returns>
        public static DragDropHandler CreateDragDropHandler(Control sourceControl, object sourceControlData, Control targetControl, object targetControlData, DragEventArgs e)
        {
            // Returning null here lets GetDragDropHandler fall back to the category reorder
            // handler, which is what happens for a category drag whose data is a collection view.
            if (sourceControl == null || sourceControlData == null || targetControl == null || targetControlData == null)
            {
                return null;
            }

            ObservableCollection<ContactDecorator> sourceContactList =
                sourceControlData as ObservableCollection<ContactDecorator>;
            if (sourceContactList == null)
            {
                return null;
            }

            ListBox sourceListBox = sourceControl as ListBox;
            if (sourceListBox == null)
            {
                return null;
            }

            CategoryDecorator sourceCategory = null;
            // The == on two collections compares references, so only the category that owns this
            // exact list matches; a different list holding the same contacts does not.
            foreach (CategoryDecorator category in MonkeyDataCacheManager.GetCategoryDataCache(UserService.GetCurrentUserId()).Items)
            {
                if (category.Contacts == sourceContactList)
                {
                    sourceCategory = category;
                    break;
                }
            }

            if (sourceCategory == null)
            {
                return null;
            }

            ListBox targetListBox = targetControl as ListBox;
            if (targetListBox == null)
            {
                return null;
            }

            CategoryDecorator targetCategory = null;
            ObservableCollection<ContactDecorator> targetContactList =
                targetControlData as ObservableCollection<ContactDecorator>;

            // When the target data is not a contact list, the drop must be on the category list:
            // its view has to wrap an ObservableCollection<CategoryDecorator>, and the row under
            // the drop point gives the target category and its contacts.
            if (targetContactList == null)
            {
                System.ComponentModel.ICollectionView targetView = targetControlData as System.ComponentModel.ICollectionView;
                ObservableCollection<CategoryDecorator> targetCategorylist = null;
                if (targetView != null)
                {
                    targetCategorylist = targetView.SourceCollection as ObservableCollection<CategoryDecorator>;
                }

                if (targetCategorylist == null)
                {
                    return null;
                }

                // A drop that hits no row yields no data, and the drag is declined.
                object categoryData = DragAndDropManager.GetObjectDataFromPoint(
                    targetListBox,
                    e.GetPosition(targetListBox));
                if (categoryData == null)
                {
                    return null;
                }

                // The cast throws if the hit row's data is something other than a
                // CategoryDecorator.
                targetCategory = (CategoryDecorator)categoryData;
                targetContactList = targetCategory.Contacts;
            }
            else
            {
                // Dropping onto another contact list finds its category the same way as the
                // source, by reference to its Contacts.
                foreach (CategoryDecorator category in MonkeyDataCacheManager.GetCategoryDataCache(UserService.GetCurrentUserId()).Items)
                {
                    if (category.Contacts == targetContactList)
                    {
                        targetCategory = category;
                        break;
                    }
                }
            }

            // A drop on the category the contact came from moves nothing (as the menus' move).
            if (targetCategory == null || targetCategory == sourceCategory)
            {
                return null;
            }

            return new DragCategoryUserToOtherCategoryHandler(
                sourceListBox, sourceContactList, sourceCategory, targetListBox, targetContactList, targetCategory);
        }

        /// <summary>
        /// Handles the drag drop.
        /// </summary>
        /// <param name="e">The <see cref="DragEventArgs" /> instance containing the event data.</param>
        public override void DoDragDrop(DragEventArgs e)
        {
            // Ctrl held during the drop turns the move into a copy, so the contact stays in its
            // source category.
            bool isControlPressed =
                        (e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey;

            bool bAddUser = false;
            bool bRemoveUser = false;

            object data = e.Data.GetData(DragAndDropManager.DragType);
            ContactDecorator contact = data as ContactDecorator;
            if (contact == null)
            {
                return;
            }

            //if copy from blockList, donothing
            if (this.m_targetCategory.CategoryId == "CF622917-CA58-4F4B-80E0-2D52A9276E8F" ||
                (this.m_sourceCategory.CategoryId == "CF622917-CA58-4F4B-80E0-2D52A9276E8F" && isControlPressed)
                )
            {
                // Drops into this fixed category id, and Ctrl copies out of it, are ignored, while
                // a plain move out of it is allowed.
                return;
            }
            // The server add runs before any local change; if it fails, neither category is
            // touched and no removal is attempted.
            bAddUser = RestfulAPI.AddContactToCategory(contact.User.UserId, this.m_targetCategory.CategoryId);
            if (!bAddUser)
            {
                return;
            }

            // The contains check keeps the contact from appearing twice when it was already listed
            // locally in the target.
            if (!this.m_targetCategory.Contacts.Contains(contact))
            {
                this.m_targetCategory.Contacts.Add(contact);
            }

            if (!isControlPressed && this.m_sourceCategory != null)
            {
                // Removal happens only after a successful add, so a failed removal leaves the
                // contact in both categories rather than in neither. Example: a plain drop from A
                // to B with the removal rejected ends with the contact in A and in B.
                bRemoveUser = RestfulAPI.RemoveContactFromCategory(contact.User.UserId, this.m_sourceCategory.CategoryId);
                if (bRemoveUser)
                {
                    this.m_sourceCategory.Contacts.Remove(contact);
                }
            }

            // The shown source list loses the contact only when the server removal succeeded, and
            // on a Ctrl copy bRemoveUser stays false. This is the same collection as the source
            // category's Contacts, and removing an item that is no longer present leaves it
            // unchanged.
            if (!isControlPressed)
            {
                if (bRemoveUser)
                {
                    this.m_sourceControlData.Remove(contact);
                }
            }
        }
    }
}
