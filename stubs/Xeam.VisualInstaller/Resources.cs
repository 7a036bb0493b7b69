// Stand-in for the installer host's resource keys (Xeam.VisualInstaller.Resources).
namespace Xeam.VisualInstaller.Resources
{
    /// <summary>
    /// Keys of the host's own strings.
    /// </summary>
    public static class LocalizationConstants
    {
        public const string ErrorMessage_NotEnoughSpace = nameof(ErrorMessage_NotEnoughSpace);
    }
}
