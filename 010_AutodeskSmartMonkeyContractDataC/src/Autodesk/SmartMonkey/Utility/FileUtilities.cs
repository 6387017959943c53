/*
 * Every folder getter goes through GetFolder, which creates the folder on each call, so callers
 * receive a directory that exists. The other helpers stand alone. Failures in log cleanup, opening
 * files and adding images are logged or returned rather than thrown, while copying lets errors
 * through.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Autodesk.SmartMonkey.Utility
{
    /// <summary>
    /// The panel's folders under the user's local application data (SmartMonkey\DataCache, Log, Images,
    /// TempImages, Downloads; each made when first asked for) and the file helpers of the chat pages.
    /// </summary>
    public static class FileUtilities
    {
        /// <summary>
        /// Stored without dots in lower case; IsImageFileExt normalises its input to match, so
        /// "PNG" and ".png" both count.
        /// </summary>
        private static readonly string[] s_imageExtensions = { "png", "jpg", "jpeg", "gif", "bmp" };

        private static string GetFolder(string name)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SmartMonkey", name);
            // CreateDirectory is a no-op for an existing folder, so calling it on every request is
            // harmless.
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The file of the per-user cache named fileName.</summary>
        public static string GetDataCachePath(string fileName)
        {
            // The ".cache" suffix is added here: "contacts" becomes DataCache\contacts.cache.
            return Path.Combine(GetFolder("DataCache"), fileName + ".cache");
        }

        public static string GetLogFolder()
        {
            return GetFolder("Log");
        }

        public static string GetImageCachePath()
        {
            return GetFolder("Images");
        }

        public static string GetTempImagePath()
        {
            return GetFolder("TempImages");
        }

        public static string GetDownloadCachePath()
        {
            return GetFolder("Downloads");
        }

        /// <summary>Deletes the folder's log files last written more than expiredDays ago.</summary>
        public static void CleanupExpiredLogs(string folder, int expiredDays)
        {
            // With expiredDays 30, a log last written 31 days ago is deleted and one written 29
            // days ago is kept. Only IOException is caught per file; other exceptions leave the
            // loop and reach the caller.
            foreach (var file in new DirectoryInfo(folder).GetFiles("*.log").Where(f => f.LastWriteTime < DateTime.Now.AddDays(-expiredDays)))
            {
                try
                {
                    file.Delete();
                }
                catch (IOException e)
                {
                    LogUtilities.LogWarn(typeof(FileUtilities), e.Message, e);
                }
            }
        }

        /// <summary>Where the image of a stored file is cached.</summary>
        public static string ConvertFileIdToImgPath(string fileId, string fileExt)
        {
            // fileExt has to come without its dot, since one is inserted here.
            return Path.Combine(GetImageCachePath(), fileId + "." + fileExt);
        }

        /// <summary>The icon of a file message by the file's extension (without its dot).</summary>
        public static string GetIcon(string fileExt)
        {
            return string.Format("../Resources/FileIcons/{0}.png", IsImageFileExt(fileExt) ? "image" : "file");
        }

        public static bool IsImageFileExt(string fileExt)
        {
            // Null is rejected, and surrounding dots are trimmed, so both Path.GetExtension output
            // and bare extensions work.
            return fileExt != null && s_imageExtensions.Contains(fileExt.Trim('.').ToLowerInvariant());
        }

        public static bool IsGifImage(string path)
        {
            return string.Equals(Path.GetExtension(path), ".gif", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsExistingImageFile(string path, out string reason)
        {
            reason = string.Empty;
            if (!File.Exists(path))
            {
                reason = string.Format("{0} does not exist.", path);
                return false;
            }
            // Existence is checked first, so a missing file with a non-image name is reported as
            // missing.
            if (!IsImageFileExt(Path.GetExtension(path)))
            {
                reason = string.Format("{0} is not an image.", path);
                return false;
            }
            return true;
        }

        public static bool OpenLocalFile(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                // Opens the file with its associated program; a failure such as a missing
                // association is logged and gives false.
                Process.Start(path);
                return true;
            }
            catch (Exception e)
            {
                LogUtilities.LogWarn(typeof(FileUtilities), e.Message, e);
                return false;
            }
        }

        public static void SaveLocalFile(string source, string destination)
        {
            // Overwrites an existing destination.
            File.Copy(source, destination, true);
        }

        public static bool IsImageInFlowDocument(FlowDocument document)
        {
            // Only images sitting directly in a paragraph's InlineUIContainer are found.
            return document.Blocks.OfType<Paragraph>().SelectMany(p => p.Inlines.OfType<InlineUIContainer>()).Any(c => c.Child is Image);
        }

        /// <summary>Puts the image at the end of the document's last paragraph.</summary>
        public static bool AddImageIntoFlowDocument(FlowDocument document, Image image, ref string errorMessage)
        {
            try
            {
                // An empty document, or one ending in a non-paragraph block, gets a new paragraph
                // so the image still lands at the end.
                Paragraph paragraph = document.Blocks.LastBlock as Paragraph;
                if (paragraph == null)
                {
                    paragraph = new Paragraph();
                    document.Blocks.Add(paragraph);
                }
                paragraph.Inlines.Add(new InlineUIContainer(image));
                return true;
            }
            catch (Exception e)
            {
                // errorMessage is left unchanged on success.
                errorMessage = e.Message;
                return false;
            }
        }
    }
}
