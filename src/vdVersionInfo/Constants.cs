namespace vdVersionInfo
{
    /// <summary>
    /// This class defines build and revision number.
    /// </summary>
    internal static class Constants
    {
        internal const string build = "6015";
        internal const string revision = "0";

        /// <summary>
        /// The product version joins the shared build and revision, giving "6.1.6015.0".
        /// </summary>
        internal const string Standard  = "6.1." + build + "." + revision;
        /// <summary>
        /// Shares build and revision with Standard, giving "3.0.6015.0".
        /// </summary>
        internal const string Converter = "3.0."  + build + "." + revision;
    }
}
