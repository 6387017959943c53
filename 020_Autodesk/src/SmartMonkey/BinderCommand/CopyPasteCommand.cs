/*
 * Runs Copy, Cut and Paste for a chat area's context menu. The menu item's Tag must be the
 * RichTextBox, and its Header text picks the action by comparing it with localized menu strings.
 * Execute does not call the text box itself. It simulates the matching Ctrl shortcut with
 * SendKeys, so the keys go to whichever control has keyboard focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.Resources;

namespace Autodesk.SmartMonkey.BinderCommand
{
    /// <summary>
    /// handle with the copy, cut and paste operate on chat area in chatwindow
    /// </summary>
    public class CopyPasteCommand : ICommand
    {
        #region ICommand implementation
        public bool CanExecute(object parameter)
        {
            var menuItem = parameter as MenuItem;
            if (menuItem == null)
            {
                return false;
            }
            var rtb = menuItem.Tag as RichTextBox;
            if (rtb == null)
            {
                return false;
            }
            // Copy and Cut are enabled only when the text box has a non-empty selection.
            if ((menuItem.Header.ToString() == Resources.Resources.CopyMenu) ||
                (menuItem.Header.ToString() == Resources.Resources.CutMenu))
            {
                if (rtb.Selection.IsEmpty)
                {
                    return false;
                }
                return true;
            }
            //Paste
            var ret = (Clipboard.ContainsImage() || Clipboard.ContainsText());
            return (ret);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            var menuItem = parameter as MenuItem;
            if (menuItem == null)
            {
                return;
            }
            var rtb = menuItem.Tag as RichTextBox;
            if (rtb == null)
            {
                return;
            }
            // The same header comparison as in CanExecute. Any unmatched header falls through to
            // the paste keystroke.
            if (menuItem.Header.ToString() == Resources.Resources.CopyMenu)
            {
                System.Windows.Forms.SendKeys.SendWait("^c");

            }
            else if (menuItem.Header.ToString() == Resources.Resources.CutMenu)
            {
                System.Windows.Forms.SendKeys.SendWait("^x");

            }
            else
            {
                System.Windows.Forms.SendKeys.SendWait("^v");
            }
        }
        #endregion
    }
}
