/*
 * Drives the add-in's name dialog, found by its type name in the add-in assembly and created by
 * reflection, through scripted steps while it is modal. Show starts a 50 ms WinForms timer before
 * calling ShowDialog, and each tick runs the next step against the live dialog. Enter types a name
 * and clicks a button. A step that throws, or a tick after the last step with the dialog still
 * open, aborts the dialog. The first such exception is rethrown once ShowDialog returns, and any
 * step left unrun fails the count check.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

namespace Autodesk.Revit.Addin.ExportViewSelector.Tests
{
    /// <summary>The name dialog (WinForms: run under xvfb-run), driven step by step as a user would.</summary>
    public class NewNameDlgTests
    {
        [Fact]
        public void ValidNameIsReturned()
        {
            // Empty start name, not a rename: the previous-name box stays hidden, and OK with a
            // new name closes the dialog with that name.
            Assert.Equal("Plans 2", Show("", false, d =>
            {
                Assert.False(d.Controls["mTextBoxPrevious"].Visible);
                Enter(d, "Plans 2", "mButtonOK");
            }));
        }

        [Fact]
        public void InvalidAndDuplicateNamesWarnAndKeepTheDialogOpen()
        {
            string name = "";
            // The test expects a:b to be rejected as invalid and ' PLANS ' as clashing with Plans,
            // so the dialog is still open for each following step. The printed warnings must come
            // in that order. Cancel then closes it, and Show returns null.
            string printed = Host.Printed(() => name = Show("", false,
                d => Enter(d, "a:b", "mButtonOK"),
                d => { Assert.True(d.Visible); Enter(d, " PLANS ", "mButtonOK"); },
                d => { Assert.True(d.Visible); Enter(d, "Plans", "mButtonCancel"); }));
            Assert.Null(name);
            Assert.Matches("not valid(.|\n)*in use already", printed);
        }

        [Fact]
        public void RenameShowsThePreviousName()
        {
            // In a rename the start name fills both the previous-name box and the name box. Cancel
            // gives null.
            Assert.Null(Show("Plans", true, d =>
            {
                Assert.True(d.Controls["mTextBoxPrevious"].Visible);
                Assert.Equal("Plans", d.Controls["mTextBoxPrevious"].Text);
                Assert.Equal("Plans", d.Controls["mTextBoxName"].Text);
                Enter(d, "Plans", "mButtonCancel");
            }));
        }

        private static void Enter(Form dlg, string name, string button)
        {
            // Setting Text raises the box's TextChanged just as typing would. PerformClick then
            // runs the button's Click handlers.
            dlg.Controls["mTextBoxName"].Text = name;
            ((Button)dlg.Controls[button]).PerformClick();
        }

        /// <summary>Shows the dialog (existing names: Plans, Sheets), runs one step a timer tick so the
        /// dialog handles each before the next; the new name, or null when it was not accepted.</summary>
        private static string Show(string name, bool isRename, params Action<Form>[] steps)
        {
            Type type = typeof(ExportViewSelectorApp).Assembly.GetType("Autodesk.Revit.Addin.ExportViewSelector.Dialog.NewNameDlg", true);
            using (var dlg = (Form)Activator.CreateInstance(type, name, new List<string> { "Plans", "Sheets" }, isRename))
            using (var timer = new Timer { Interval = 50 })
            {
                int step = 0;
                Exception failure = null;
                timer.Tick += (s, e) =>
                {
                    try
                    {
                        // A tick after the last step means the dialog ignored that step's button,
                        // so the test fails instead of hanging.
                        if (step == steps.Length) throw new InvalidOperationException("The dialog is still open after the last step.");
                        steps[step++](dlg);
                    }
                    catch (Exception ex)
                    {
                        // Only the first failure is kept. A tick that fails after Abort was set
                        // does not replace the cause.
                        failure = failure ?? ex;
                        // Setting DialogResult on a modal form closes it, which ends ShowDialog.
                        dlg.DialogResult = DialogResult.Abort;
                    }
                };
                timer.Start();
                DialogResult result = dlg.ShowDialog();
                // Capture keeps the failing step's own stack trace when rethrown on the test
                // thread.
                if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
                // Catches a dialog that closed before every step ran, for example one that
                // accepted a name a step expected it to warn about.
                Assert.Equal(steps.Length, step);
                // NewName is read only on OK. Cancel and Abort give null.
                return result == DialogResult.OK ? (string)type.GetProperty("NewName").GetValue(dlg) : null;
            }
        }
    }
}
