namespace Torritix.Obviria.Update
{
    /// <summary>
    ///     An update package.
    /// </summary>
    public class TorritixUpdatePackageInfo
    {
        public string ReleaseId { get; set; }

        public string Name { get; set; }

        /// <summary>
        ///     True when the package belongs to the machine's best-known configuration.
        /// </summary>
        public bool BkcSupported { get; set; }

        public bool IsBkcSupportedPackage()
        {
            return BkcSupported;
        }
    }
}
