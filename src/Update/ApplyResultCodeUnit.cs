/*
 * Reads one install result code as yes or no questions about the package.
 */
namespace Torritix.Obviria.Update
{
    /// <summary>
    ///     Tells what an install's result code means for the package.
    /// </summary>
    public class ApplyResultCodeUnit
    {
        private readonly ExtensibleApplyResultCode _Code;

        public ApplyResultCodeUnit(ExtensibleApplyResultCode code)
        {
            _Code = code;
        }

        public bool IsPackageInstalled
        {
            // A package that still waits for a restart counts as installed.
            get { return _Code == ExtensibleApplyResultCode.Installed || _Code == ExtensibleApplyResultCode.InstalledPendingReboot; }
        }

        public bool IsInterruptedByUserActivity
        {
            // Only the code for user activity counts; other codes that are not installed are plain
            // failures.
            get { return _Code == ExtensibleApplyResultCode.InterruptedByUserActivity; }
        }
    }
}
