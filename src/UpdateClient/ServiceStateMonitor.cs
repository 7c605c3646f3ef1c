/*
 * Exposes the update service's state as a property stored in the service configuration. One shared
 * instance comes from StateMonitorFactory.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.UpdateClient
{
    /// <summary>
    ///     Follows the update service's state, kept in ServiceCfg.UpdateScheduler.CurrentUpdateState.
    /// </summary>
    public class ServiceStateMonitor
    {
        /// <summary>
        /// Shared by all instances.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceStateMonitor));

        public enum ServiceStates
        {
            Idle,
            ScheduledAction,
            RebootNeeded,
            SelfUpdate,
            ChainedUpdate
        }

        /// <summary>
        /// No field holds the state; each get or set goes to the configuration, so every instance
        /// sees the same state.
        /// </summary>
        public ServiceStates CurrentServiceState
        {
            get { return ServiceCfg.UpdateScheduler.CurrentUpdateState; }
            set { ServiceCfg.UpdateScheduler.CurrentUpdateState = value; }
        }

        /// <summary>
        /// Only logs the current state; no events are watched.
        /// </summary>
        public void StartEventMonitor()
        {
            _Logger.Debug($"Service state monitor starts in state {CurrentServiceState}");
        }

        /// <summary>
        /// Only logs, like StartEventMonitor.
        /// </summary>
        public void StopEventMonitor()
        {
            _Logger.Debug($"Service state monitor stops in state {CurrentServiceState}");
        }

        public static bool IsRebootNeeded(ServiceStates state)
        {
            return state == ServiceStates.RebootNeeded;
        }

        /// <summary>
        /// Self updates and chained updates are treated as one case.
        /// </summary>
        public static bool IsSelfOrChainedUpdate(ServiceStates state)
        {
            return state == ServiceStates.SelfUpdate || state == ServiceStates.ChainedUpdate;
        }
    }

    public static class StateMonitorFactory
    {
        /// <summary>
        /// Created once, when the factory type is first used.
        /// </summary>
        private static readonly ServiceStateMonitor _Instance = new ServiceStateMonitor();

        public static ServiceStateMonitor GetInstance()
        {
            return _Instance;
        }
    }
}
