/*
 * Holds each package's install result after the apply step. The reboot flag is computed from the
 * current list each time it is read.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.Update
{
    public class ExtendedUpdatesApplyResult : OperationResult
    {
        public ExtendedUpdatesApplyResult(List<UpdateComponentApplyResult> updateComponentApplyResultList)
        {
            UpdateComponentApplyResultList = updateComponentApplyResultList;
        }

        public List<UpdateComponentApplyResult> UpdateComponentApplyResultList { get; private set; }

        /// <summary>
        ///     True when an installed package needs a restart to finish.
        /// </summary>
        public bool IsRebootRequired
        {
            // An empty list gives false.
            get { return UpdateComponentApplyResultList.Any(result => result.Code == ExtensibleApplyResultCode.InstalledPendingReboot); }
        }

        /// <summary>
        ///     Keeps only the given results.
        /// </summary>
        public void UpdateComponentList(List<UpdateComponentApplyResult> updateComponentApplyResultList)
        {
            // Later reads of IsRebootRequired look only at the new list.
            UpdateComponentApplyResultList = updateComponentApplyResultList;
        }
    }

    /// <summary>
    /// One package's install outcome.
    /// </summary>
    public class UpdateComponentApplyResult
    {
        public UpdateComponentApplyResult(TorritixUpdatePackageInfo updateComponent, ExtensibleApplyResultCode code)
        {
            UpdateComponent = updateComponent;
            Code = code;
        }

        public TorritixUpdatePackageInfo UpdateComponent { get; }

        public ExtensibleApplyResultCode Code { get; }
    }
}
