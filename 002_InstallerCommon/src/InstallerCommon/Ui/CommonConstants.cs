/*
 * Platform strings naming the 32-bit (x86) and 64-bit (x64) architectures.
 */
namespace InstallerCommon.Ui
{
    public static class CommonConstants
    {
        public const string X86Platform = "x86";
        public const string X64Platform = "x64";
    }
}
