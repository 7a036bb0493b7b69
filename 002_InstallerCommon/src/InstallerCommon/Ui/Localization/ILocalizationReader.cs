namespace InstallerCommon.Ui.Localization
{
    public interface ILocalizationReader
    {
        /// <summary>
        /// Returns loaded localization for the text with the specified key.
        /// </summary>
        /// <param name="resourceKey"></param>
        /// <returns></returns>
        string Localize(string resourceKey);
    }
}
