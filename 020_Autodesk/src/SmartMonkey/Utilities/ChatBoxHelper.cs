/*
 * Pastes a bitmap into a rich text box's flow document as an image and keeps a copy of it in a
 * temp folder. OnPaste refuses when the document already holds an image. Otherwise it calls
 * InsertImage and writes the file only after the insert succeeds. CreateImage picks the display
 * size for both paths. Exceptions are logged and reported as Failure instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.Utility;
using Autodesk.UserControls;
using FileUtilities = Autodesk.SmartMonkey.Utility.FileUtilities;

namespace Autodesk.SmartMonkey.Utilities
{
    static class ChatBoxHelper
    {
        //paste image directly
        public static PasteResult OnPaste(this RichTextBox box, BitmapSource bs)
        {
            // Starting at Failure means every early return and the catch block report Failure
            // without setting it again.
            PasteResult result = new PasteResult { PasteRes = PasteResultEnum.Failure };
            try
            {
                var image = CreateImage(bs);
                if (image == null)
                    return result;
                
                // check if there is an image in the text box
                if (FileUtilities.IsImageInFlowDocument(box.Document))
                {
                    // Only one picture is allowed per reply, so the user sees an error and the
                    // caller gets AlreadyHasImage rather than Failure.
                    SmartMonkeyMessageBox.ShowErrorMessage(Resources.Resources.MessageBoxContainOnePictureInOneReply, box);
                    result.PasteRes = PasteResultEnum.AlreadyHasImage;
                    return result;
                }

                // The file is saved only after a successful insert, so a failed insert creates no
                // temp file and TempFilePath stays null.
                if (InsertImage(box, bs))
                {
                    // save image into temp folder
                    var directory = FileUtilities.GetTempImagePath();
                    // A new Guid as the name gives each paste its own file in the temp directory.
                    var path = string.Format("{0}\\{1}.jpg", directory, Guid.NewGuid().ToString());
                    SaveClipboardImageToFile(path, bs);
                    result.PasteRes = PasteResultEnum.Success;
                    result.TempFilePath = path;
                }

                return result;
            }
            catch (Exception e)
            {
                LogUtilities.LogWarn(typeof(ChatBoxHelper), e.ToString(), e);
                return result;
            }
        }

        //use imagedata to insert image into this richboxx
        public static bool InsertImage(this RichTextBox box, BitmapSource bs)
        {
            var image = CreateImage(bs);
            if (image == null)
                return false;
            try
            {
                string strErrorMessage = string.Empty;
                // On failure, AddImageIntoFlowDocument fills strErrorMessage, which is shown to
                // the user here.
                if(!FileUtilities.AddImageIntoFlowDocument(box.Document, image, ref strErrorMessage)) {
                    SmartMonkeyMessageBox.ShowErrorMessage(strErrorMessage, box);
                    return false;
                }

                box.Focus();
                return true;
            }
            catch (Exception e)
            {
                LogUtilities.LogWarn(typeof(ChatBoxHelper), e.ToString(), e);
                return false;
            }
        }

        private static Image CreateImage(BitmapSource bs)
        {
            // A bitmap of 100x60 keeps its own size. A 120x60 or 100x90 bitmap falls through and
            // is shown at height 80 with its width left unset.
            if (bs.Height <= 80 && bs.Width < 120)
            {
                return new Image
                {
                    Source = bs,
                    Height = bs.Height,
                    Width = bs.Width,
                    HorizontalAlignment = HorizontalAlignment.Left
                };
            }

            return new Image
            {
                Source = bs,
                Height = 80,
                HorizontalAlignment = HorizontalAlignment.Left
            };
        }
      
        private static void SaveClipboardImageToFile(string filePath, BitmapSource bs)
        {
            if (bs == null) return;
            try
            {
                // FileMode.Create replaces any existing file at this path.
                using (var tempFileStream = new FileStream(filePath, FileMode.Create))
                {
                    // The bitmap is written as one PNG frame.
                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bs));
                    encoder.Save(tempFileStream);
                }
            }
            catch (Exception ex)
            {
                // A save error is shown in a message box and not rethrown, so OnPaste still
                // reports Success.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// DefaultValue only describes a default. A new instance has PasteRes Success, the enum's
        /// zero value, which is why OnPaste sets Failure explicitly.
        /// </summary>
        public class PasteResult
        {
            [DefaultValue(PasteResultEnum.Failure)]
            public PasteResultEnum PasteRes { get; set; }

            [DefaultValue(null)]
            public string TempFilePath { get; set; }
        }

        public enum PasteResultEnum
        {
            Success,
            Failure,
            AlreadyHasImage
        }
    }
}
