namespace Autodesk.SmartMonkey.DBAPI
{
    public class ApplicationEventManager
    {
        public delegate void OnFileReceivedDel(string fileUrl);
        public static event OnFileReceivedDel OnFileReceived;
        public static void NotifyFileReceived(string fileUrl)
        {
            if (OnFileReceived != null)
            {
                OnFileReceived(fileUrl);
            }
        }

    }
}
