/*
 * Caches BitmapImage objects by URL string in a static dictionary shared across the process.
 * GetHeadImage returns a cached image or starts loading a new one, which joins the table only when
 * its download completes. Serialization writes and reads that same static table, so building an
 * instance from serialized data replaces the table for every caller.
 */
using Autodesk.SmartMonkey.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [Serializable]
    public class HeadImageCache : ISerializable
    {
        static private string StaticHeadImageTable = "static.HeadImageTable";
        static private Dictionary<string, BitmapImage> m_headImageTable = new Dictionary<string, BitmapImage>();

        public HeadImageCache (SerializationInfo info, StreamingContext context)
        {
            m_headImageTable = (Dictionary<string, BitmapImage>)info.GetValue(StaticHeadImageTable, typeof(Dictionary<string, BitmapImage>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(StaticHeadImageTable, m_headImageTable);
        }

        static public BitmapImage GetHeadImage(string strUrl)
        {
            BitmapImage img = null;

            try
            {
                if (m_headImageTable.ContainsKey(strUrl))
                    return m_headImageTable[strUrl];

                img = new BitmapImage(new Uri(strUrl, UriKind.RelativeOrAbsolute));

                // Until this fires, further calls for the same URL each build a new BitmapImage.
                img.DownloadCompleted += (sender, e) =>
                {
                    m_headImageTable[strUrl] = img;
                };
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(HeadImageCache), ex.Message, null);
            }

            return img;
        }
    }
}
