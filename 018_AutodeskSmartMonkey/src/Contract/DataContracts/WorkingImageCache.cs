/*
 * Holds one process-wide dictionary from string keys to WPF bitmap images, reached only through a
 * lazily created single instance.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    public class WorkingImageCache
    {
        private static WorkingImageCache s_workingImageCache;

        private Dictionary<string, BitmapImage> m_workingImageMap;

        private WorkingImageCache()
        {
            m_workingImageMap = new Dictionary<string, BitmapImage>();
        }

        public static WorkingImageCache getWorkingImageCache()
        {
            // The first call creates the instance with an empty map, and later calls return that
            // same object, so all callers share its entries.
            if (s_workingImageCache == null) 
            {
                s_workingImageCache = new WorkingImageCache();
            }
            return s_workingImageCache;
        }

        public Dictionary<string, BitmapImage> WorkingImageMap { get {return m_workingImageMap;}}

    }
}
