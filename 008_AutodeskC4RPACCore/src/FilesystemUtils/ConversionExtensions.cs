/*
 * Long extension methods that convert sizes in powers of 1024. Bytes-to-MB and bytes-to-GB use
 * integer division, so fractions are truncated.
 */
namespace Autodesk.C4R.PAC.Core.FilesystemUtils
{
    public static class ConversionExtensions
    {
        public static long GbToBytes(this long gb) => gb * 1024L * 1024L * 1024L;
        public static long BytesToMb(this long bytes) => bytes / 1024L / 1024L;
        public static long BytesToGb(this long bytes) => bytes / 1024L / 1024L / 1024L;
    }
}
