/*
 * Holds a fixed flag that Main reads to mark each run as an uninstall request.
 */
namespace VibepolloInstaller
{
    internal static class BuildFlavor
    {
        public static readonly bool IsUninstallOnly = true;
    }
}
