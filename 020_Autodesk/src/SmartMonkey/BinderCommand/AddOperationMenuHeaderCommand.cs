/*
 * Implements a WPF command that toggles a popup and then passes a header string to a static
 * delegate. Execute expects a list of exactly two non-null items: the header object and the Popup.
 * Any other shape is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace Autodesk.SmartMonkey.BinderCommand
{
    /// <summary>
    /// handler the AddOperationMenu on the MainPage
    /// </summary>
    public class AddOperationMenuHeaderCommand : ICommand
    {
        public delegate bool DelAddOperationMenuHeader(String header);
        /// <summary>
        /// Set from outside this class; while it is null, Execute still toggles the popup but
        /// passes the header to no one.
        /// </summary>
        public static DelAddOperationMenuHeader MethodAddOperationMenuHeader;
        #region ICommand implementation
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // A null parameter passes this cast and is then rejected by the check below.
            var param = (List<object>) parameter;
            if (param == null ||
                param.Count != 2 ||
                param.Count(o => o == null) >0)
            {
                return;
            }
            var header = param[0].ToString();
            var popup = (Popup) param[1];
            // The popup is flipped before the delegate runs, so a click on an open menu closes it.
            popup.IsOpen = !popup.IsOpen;
            if (MethodAddOperationMenuHeader != null)
            {
                MethodAddOperationMenuHeader(header);
            }
        }
        #endregion
    }
}
