using System;
using System.Globalization;
using System.IO.Abstractions;
using Autodesk.Extensions;

namespace Autodesk.C4R.PAC.Core.FilesystemUtils
{
    public static class DriveUtils
    {
        /// <summary>
        /// Returns the whole drive size in GB, less the gap percentage only when the drive is the
        /// system drive. Free space is not considered. For example, 476 GB at 10% gives 476 - 47 =
        /// 429.
        /// </summary>
        public static long GetSafeFreeDiskSpaceGb(IFileSystem fileSystem, string rootCachePath, int diskGapPercentage)
        {
            Check.IsNotNull(fileSystem, nameof(fileSystem));
            var driveName = DriveName(fileSystem, rootCachePath);
            var isSystemDrive = IsSystemDrive(fileSystem, driveName);

            var driveSizeGb = fileSystem.DriveInfo.New(driveName).TotalSize.BytesToGb();

            if (isSystemDrive)
            {
                var diskGapGb = (driveSizeGb * diskGapPercentage) / 100;
                driveSizeGb = driveSizeGb - diskGapGb;
            }

            return driveSizeGb;
        }

        private static string DriveName(IFileSystem fileSystem, string path)
        {
            return fileSystem.Path.GetPathRoot(path);
        }

        private static bool IsSystemDrive(IFileSystem fileSystem, string driveName)
        {
            // Drive roots are compared without regard to case, so "c:\" matches "C:\".
            // Where there is no system directory (Mono on Linux) no drive is the system drive.
            return Environment.SystemDirectory.Length > 0 &&
                   string.Compare(driveName, DriveName(fileSystem, Environment.SystemDirectory), true, CultureInfo.InvariantCulture) == 0;
        }
    }
}
