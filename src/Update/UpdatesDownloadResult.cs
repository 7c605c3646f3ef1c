/*
 * Holds each package's download result, for the step that installs them.
 */
using System.Collections.Generic;

namespace Torritix.Obviria.Update
{
    public class UpdatesDownloadResult : OperationResult
    {
        public UpdatesDownloadResult(List<UpdateComponentDownloadResult> updateComponentDownloadResultList)
        {
            UpdateComponentDownloadResultList = updateComponentDownloadResultList;
        }

        /// <summary>
        /// The list cannot be replaced.
        /// </summary>
        public List<UpdateComponentDownloadResult> UpdateComponentDownloadResultList { get; }
    }

    /// <summary>
    /// One package's download outcome.
    /// </summary>
    public class UpdateComponentDownloadResult
    {
        public UpdateComponentDownloadResult(TorritixUpdatePackageInfo updateComponent, DownloadResultCode code)
        {
            UpdateComponent = updateComponent;
            Code = code;
        }

        public TorritixUpdatePackageInfo UpdateComponent { get; }

        public DownloadResultCode Code { get; }
    }
}
