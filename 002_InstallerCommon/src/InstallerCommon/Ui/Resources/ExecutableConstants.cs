namespace InstallerCommon.Ui.Resources
{
    /// <summary>
    /// Names of the executables the setup starts or stops. The product's setup imports this class statically;
    /// it names its executables itself (its own Constants), so none is shared here yet.
    /// </summary>
    public static class ExecutableConstants
    {
    }
}
