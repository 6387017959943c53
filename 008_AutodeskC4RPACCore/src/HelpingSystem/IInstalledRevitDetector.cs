namespace Autodesk.C4R.PAC.Core.HelpingSystem
{
    /// <summary>
    /// Interface for 'installed Revit' detector.
    /// </summary>
    public interface IInstalledRevitDetector
    {
        /// <summary>
        /// Detects the latest revit version.
        /// </summary>
        /// <returns>The latest version in the format of YYYY (ex; 2016, 2017)</returns>
        string DetectLatestRevitVersion();
    }
}
