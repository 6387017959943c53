using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.Addin.ExportViewSelector;
using Autodesk.Revit.Addin.ExportViewSelector.Properties;

namespace Autodesk.Revit.Addin.ExportViewSelector.Dialog
{
   internal partial class NewNameDlg : Form
   {
      /// <summary>
      /// NewNameDlg constructor.
      /// </summary>
      /// <param name="name">Give the name to NewSetDlg window.</param>
      /// <param name="existingStrings">The strings provided to check the 
      /// duplicated name.</param>
      public NewNameDlg(string name, List<string> existingStrings, bool isRename = false)
      {
         // The controls must exist before LocalizeDlg and InitializePreviousNameControls set their
         // text and positions.
         InitializeComponent();
         LocalizeDlg();
         CurrentName = name;
         ExistingStrings = existingStrings;
         // Only rename mode keeps the starting name as the previous name. An empty PreviousName
         // makes InitializePreviousNameControls collapse the previous-name row.
         if (isRename)
         {
            PreviousName = CurrentName;
         }
         else
         {
            PreviousName = "";
         }

         // The layout is adjusted here, before Load. The Load handler only fills the name box.
         InitializePreviousNameControls();
      }

      /// <summary>
      /// The new name that specified by user.
      /// </summary>
      public string NewName
      {
         get;
         private set;
      }

      /// <summary>
      /// A string list that contains all existing names.
      /// </summary>
      private List<string> ExistingStrings
      {
         get;
         set;
      }

      /// <summary>
      /// The name of item to be made here.
      /// </summary>
      private string CurrentName
      {
         get;
         set;
      }

      private string PreviousName
      {
         get;
         set;
      }

      /// <summary>
      /// Initialize name controls and fill text box with given string.
      /// </summary>
      private void NewSetDlg_Load(object sender, System.EventArgs e)
      {
         mTextBoxName.Text = CurrentName;
      }

      /// <summary>
      /// Handle the Click event of OK button.
      /// </summary>
      private void mButtonOK_Click(object sender, System.EventArgs e)
      {
         // Setting DialogResult closes the form, which raises FormClosing, where the duplicate
         // check runs. An invalid name leaves DialogResult unset, so the dialog stays open.
         if (Autodesk.Revit.DB.NamingUtils.IsValidName(mTextBoxName.Text))
         {
            DialogResult = DialogResult.OK;
            // The interaction between the NewNameDlg form and it's callar 
            // ExportView form will be handled in "FormClosing" event handler
            // (NewSetDlg_FormClosing).

         }
         else
         {
            Autodesk.Revit.UI.TaskDialog taskDialog = new Autodesk.Revit.UI.TaskDialog(Properties.Resources.STR_Warning);
            taskDialog.MainInstruction = Properties.Resources.STR_Invalid_Name;
            taskDialog.TitleAutoPrefix = false;
            taskDialog.Show();
         }
      }

      /// <summary>
      /// Handle the Click event of Cancel button.
      /// </summary>
      private void mButtonCancel_Click(object sender, System.EventArgs e)
      {
         DialogResult = DialogResult.Cancel;
      }

      /// <summary>
      /// Handle the FormClosing event.
      /// </summary>
      private void NewSetDlg_FormClosing(object sender, FormClosingEventArgs e)
      {
         // A cancelled close skips the duplicate check entirely.
         if (DialogResult == DialogResult.OK)
         {
            if (IsNameDuplicated())
            {
               Autodesk.Revit.UI.TaskDialog taskDialog = new Autodesk.Revit.UI.TaskDialog(Properties.Resources.STR_Warning);
               taskDialog.MainInstruction = Properties.Resources.STR_Warning_DuplicateName;
               taskDialog.TitleAutoPrefix = false;
               taskDialog.Show();
               // Cancelling the close keeps the dialog open so the user can edit the name.
               e.Cancel = true;
            }

            NewName = mTextBoxName.Text;
         }
      }

      /// <summary>
      /// Handles the TextChanged event of the new name text box.
      /// </summary>
      private void mTextBoxName_TextChanged(object sender, System.EventArgs e)
      {
         string textStr = DialogUtility.TrimAndLowerString(mTextBoxName.Text);
         // Whitespace-only text trims to empty and keeps OK disabled.
         mButtonOK.Enabled = !string.IsNullOrEmpty(textStr);
      }

      /// <summary>
      /// Localize all controls of the form.
      /// </summary>
      private void LocalizeDlg()
      {
         LocalizeStrings();
      }

      /// <summary>
      /// Localize all strings of the controls of the form.
      /// </summary>
      private void LocalizeStrings()
      {
         this.Text = Properties.Resources.STR_NewName;
         mLabelPrevious.Text = Properties.Resources.STR_Label_Previous;
         mLabelName.Text = Properties.Resources.STR_Label_Name;
         mButtonOK.Text = Properties.Resources.STR_OK;
         mButtonCancel.Text = Properties.Resources.STR_Cancel;
      }

      private void HidePreviousControls()
      {
         mTextBoxPrevious.Visible = false;
         mLabelPrevious.Visible = false;
         // The rows below move up by the previous box's height plus its top offset. For example, a
         // height of 20 at Y 12 gives an offset of -32.
         int delta = -(mTextBoxPrevious.Size.Height + mTextBoxPrevious.Location.Y);
         OffsetControlY(mLabelName, delta);
         OffsetControlY(mTextBoxName, delta);
         OffsetControlY(mButtonOK, delta);
         OffsetControlY(mButtonCancel, delta);
         OffsetControlY(mToolStrip, delta);
         // The form shrinks by the same amount, so the bottom margin under the buttons is
         // unchanged.
         Size = new Size(Size.Width, this.Height + delta);
      }

      private void InitializePreviousNameControls()
      {
         // A whitespace-only previous name is treated as no previous name.
         string preStr = DialogUtility.TrimAndLowerString(PreviousName);
         if (string.IsNullOrEmpty(preStr))
         {
            HidePreviousControls();
            return;
         }
         mTextBoxPrevious.Text = PreviousName;
         // In rename mode the previous-name row stays. Only the separator strip is hidden, and the
         // buttons move up by its height.
         HideSeparator();
      }

      private void HideSeparator()
      {
         mToolStrip.Visible = false;
         int delta = -(mToolStripSeparator.Size.Height);
         OffsetControlY(mButtonOK, delta);
         OffsetControlY(mButtonCancel, delta);
         Size = new Size(Size.Width, this.Height + delta);
      }

      /// <summary>
      /// Adjust the location of a control with an offset in Y axis.
      /// </summary>
      /// <param name="control">The control to be adjusted.</param>
      /// <param name="offsetY">The offset in Y axis.</param>
      private void OffsetControlY(Control control, int offsetY)
      {
         control.Location = new Point(control.Location.X, control.Location.Y + offsetY);
      }

      /// <summary>
      /// Check whether the new name is duplicated with other names in list.
      /// </summary>
      private bool IsNameDuplicated()
      {
         return DialogUtility.IsStringDuplicated(mTextBoxName.Text, ExistingStrings);
      }
   }
}
