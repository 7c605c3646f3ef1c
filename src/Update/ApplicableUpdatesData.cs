/*
 * Holds the package list that a scan hands to the download step. SetPdkUpdates lets a later step
 * replace it.
 */
using System.Collections.Generic;

namespace Torritix.Obviria.Update
{
    /// <summary>
    ///     The updates a scan found for this machine.
    /// </summary>
    public class ApplicableUpdatesData : OperationResult
    {
        public ApplicableUpdatesData(List<TorritixUpdatePackageInfo> pdkUpdates)
        {
            PdkUpdates = pdkUpdates;
        }

        /// <summary>
        /// Can be replaced after construction, so keep no reference to an earlier list.
        /// </summary>
        public List<TorritixUpdatePackageInfo> PdkUpdates { get; private set; }

        public void SetPdkUpdates(List<TorritixUpdatePackageInfo> pdkUpdates)
        {
            PdkUpdates = pdkUpdates;
        }
    }
}
