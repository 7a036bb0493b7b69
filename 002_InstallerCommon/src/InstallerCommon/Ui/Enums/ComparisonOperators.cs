namespace InstallerCommon.Ui.Enums
{
    /// <summary>
    /// Operator used when comparing two values, for example version numbers.
    /// </summary>
    public enum ComparisonOperators
    {
        /// <summary>
        /// Equals to =
        /// </summary>
        Equal,

        /// <summary>
        /// Not equals to !=
        /// </summary>
        NotEqual,

        /// <summary>
        /// Less then &lt;
        /// </summary>
        LessThan,

        /// <summary>
        /// Less then or equal to &lt;=
        /// </summary>
        LessThanOrEqual,

        /// <summary>
        /// More then &gt;
        /// </summary>
        GreaterThan,

        /// <summary>
        /// More then or equal to &gt;=
        /// </summary>
        GreaterThanOrEqual
    }
}
