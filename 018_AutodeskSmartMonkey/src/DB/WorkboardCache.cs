namespace Autodesk.SmartMonkey.DB
{
    /// <summary>The per-user workboard's part of the disk cache; it holds nothing yet, but is written and read with the rest.</summary>
    [System.Serializable]
    public class WorkboardCache
    {
    }
}
