/*
 * Enables and runs contact-list menu items that add a contact to a category, or copy or move one
 * into it. The binding parameter is a list of a category id and an inner list of a source object
 * and a CategoryMenuItemsEnvironment mode. CanExecute checks the shape, works out the user id for
 * the mode and disables the item when that user is already in the category. Execute sends the
 * action to one of two static delegates, or adds the contact itself through UIUtility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.BinderCommand
{
    /// <summary>
    /// Handler the contact list menu item's command
    /// </summary>
    public class CategoryMenuItemCommand : ICommand
    {
        /// <summary>
        /// Static hooks filled in by other code; if one is unset, Execute does nothing for its
        /// modes.
        /// </summary>
        public delegate bool DelAddContactFromSearch(string categoryId, string contactId);
        public delegate bool DelHandlerContactFromCategory(string categoryId, bool forCopy);
        public static DelAddContactFromSearch MethodAddContactFromSearch;
        public static DelHandlerContactFromCategory MethodHandlerContactFromCategory;
        #region ICommand implementation
        public bool CanExecute(object parameter)
        {
            var param = (List<object>)parameter;
            if (param == null ||
                param.Count != 2 ||
                param.Count(o => o == null) > 0)
            {
                return false;
            }
            var categoryId = param[0].ToString();
            // This one fixed category id is never offered as a target.
            if (categoryId == "CF622917-CA58-4F4B-80E0-2D52A9276E8F")
            {
                return false;
            }
            // The inner list must hold the source object first and the mode second.
            var ctMenuParam = (List<object>)param[1];
            if (ctMenuParam == null ||
                ctMenuParam.Count != 2 ||
                ctMenuParam.Count(o => o == null) > 0)
            {
                return false;
            }
            var mod = (CategoryMenuItemsEnvironment)ctMenuParam[1];
            string userId = null;
            // In most modes the first inner item's string form is the user id. From a
            // notification, the id is the sender's FromId.
            if (mod != CategoryMenuItemsEnvironment.AddFromNotification)
            {
                userId = ctMenuParam[0].ToString();
            }
            else
            {
                var activityDecorator = ctMenuParam[0] as ActionItemsDataBindingDecorator;
                if (activityDecorator != null)
                {
                    userId = ((NotificationDataBindingDecorator) activityDecorator).FromId;
                }
            }
            // If no user id could be found, the command is disabled rather than asking about
            // membership.
            return userId != null && !IsUserInCategory(categoryId,
                                                       userId);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Execute does not check the parameter again. It expects the same two-level list that
        /// CanExecute validates, and any mode not named below does nothing.
        /// </summary>
        public void Execute(object parameter)
        {
            var param = (List<object>) parameter;
            var categoryId = param[0].ToString();
            var ctMenuParam = (List<object>)param[1];
            var mod = (CategoryMenuItemsEnvironment)ctMenuParam[1];
            if(mod == CategoryMenuItemsEnvironment.AddFromSearch)
            {
                var contactId = ctMenuParam[0].ToString();
                if (MethodAddContactFromSearch != null)
                {
                    MethodAddContactFromSearch(categoryId, contactId);
                }
            }
            else if (mod == CategoryMenuItemsEnvironment.CopyInCategory ||
                mod == CategoryMenuItemsEnvironment.MoveInCategory ||
                mod == CategoryMenuItemsEnvironment.AddFromStatus)
            {
                if (MethodHandlerContactFromCategory != null)
                {
                    // The second argument is forCopy. It is true for CopyInCategory and
                    // AddFromStatus and false for MoveInCategory, so only a move takes the contact
                    // out of its old category.
                    MethodHandlerContactFromCategory(categoryId,
                                                     mod == CategoryMenuItemsEnvironment.
                                                                 CopyInCategory ||
                                                     mod == CategoryMenuItemsEnvironment.
                                                                 AddFromStatus );
                }
            }
            else if (mod == CategoryMenuItemsEnvironment.AddFromProjectThumbnailBar)
            {
                var userId = ctMenuParam[0].ToString();
                AddContactFromProjectMember(categoryId, userId);
            }
            else if (mod == CategoryMenuItemsEnvironment.AddFromNotification)
            {
                var notificationDecorator = ctMenuParam[0] as NotificationDataBindingDecorator;
                if (notificationDecorator != null)
                {
                    AddContactFromProjectMember(categoryId, notificationDecorator.FromId);
                }
            }
        }
        #endregion

        /// <summary>
        /// UIUtility.AddContactFromSearch returns an error message; null or empty means success.
        /// Any other text is shown in an error box over the main window, and false is returned.
        /// </summary>
        private bool AddContactFromProjectMember(string categoryId , string contactId)
        {
            var msg = UIUtility.AddContactFromSearch(categoryId, contactId);          
            if (msg == null || msg == "")
            {
                return true;
            }
            Autodesk.UserControls.SmartMonkeyMessageBox.ShowErrorMessage(msg, WPFUtility.MainWindow);
            return false;
        }

        
        /// <summary>
        /// Membership is checked in the categories of the signed-in user, taken from UserService.
        /// </summary>
        private bool IsUserInCategory(string categoryId , string contactId)
        {
            return CategoryEditingManager.IsInCategory(categoryId,contactId,UserService.GetCurrentUserId());      
        }
    }
}
