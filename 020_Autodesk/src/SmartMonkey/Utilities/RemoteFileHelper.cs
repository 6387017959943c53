namespace Autodesk.SmartMonkey.Utilities
{
    using System;
    using System.IO;

    /// <summary>
    /// The RemoteFile helper
    /// </summary>
    public class RemoteFileHelper
    {
        /// <summary>
        /// get the fileName and fileExt
        /// </summary>
        /// <param name="fileUrl">the file url</param>
        /// <param name="fileName">the output fileName</param>
        /// <param name="fileExt">the output file ext</param>
        public static void GetFileInfo(string fileUrl, out string fileName, out string fileExt)
        {
            // Both outputs are empty for a null or empty url.
            fileName = fileExt = string.Empty;
            if (!string.IsNullOrEmpty(fileUrl))
            {
                // For example, "files/report.pdf" gives "report.pdf" and "pdf", because leading
                // dots of the extension are trimmed.
                fileName = Path.GetFileName(fileUrl);
                fileExt = Path.GetExtension(fileUrl).Trim(new char[] { '.' });
            }
        }
    }
}
