namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    ///     The application on whose behalf the service works.
    /// </summary>
    public class ApplicationInfo
    {
        public ApplicationInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        ///     Telemetry is not part of this program, so the consent has nothing to update here.
        /// </summary>
        public void UpdateTelemetryConsent(string clientInfoName, bool consent)
        {
        }
    }
}
