// Stand-in for the update service behind UpdateClient. It works on the data folder:
// catalog/catalog.json lists the packages, whose files lie beside it; inventory.json maps each
// installed component's name to its version. A scan finds the catalog packages newer than their
// installed version that pass the filter; a download copies package files to downloads/; an
// install records the new versions in the inventory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.UpdateClient
{
    public sealed class UpdateClient : IDisposable
    {
        private static string CatalogFolder => Path.Combine(Storage.DataFolder, "catalog");
        private static string InventoryFile => Path.Combine(Storage.DataFolder, "inventory.json");
        private static string DownloadFolder => Path.Combine(Storage.DataFolder, "downloads");

        public UpdateClient(ApplicationInfo applicationInfo)
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        ///     Marks the service as working for a scheduled action, or back to idle.
        /// </summary>
        public void SetScheduledAction(bool isScheduledAction)
        {
            ServiceCfg.UpdateScheduler.CurrentUpdateState = isScheduledAction
                ? ServiceStateMonitor.ServiceStates.ScheduledAction
                : ServiceStateMonitor.ServiceStates.Idle;
        }

        public async Task<OperationResult> GetMandatoryUpdatesDataAsync(CancellationToken cancellationToken, IProgress<OperationProgress> progress,
            ProxyInfo proxy, Dictionary<string, object> extendedParameters)
        {
            List<CatalogPackage> applicable = await ScanAsync(cancellationToken);
            return new ApplicableUpdatesData(applicable.Where(package => package.Mandatory).ToList<TorritixUpdatePackageInfo>());
        }

        public async Task<ApplicableUpdatesData> GetApplicableUpdatesDataAsync(CancellationToken cancellationToken, IProgress<OperationProgress> progress,
            Expression<Predicate<SoftwareComponentFilter>> filter, ProxyInfo proxy, Uri serviceUri, Dictionary<string, object> extendedParameters,
            bool forceRescan = false)
        {
            Predicate<SoftwareComponentFilter> passes = filter.Compile();
            List<CatalogPackage> applicable = await ScanAsync(cancellationToken);
            return new ApplicableUpdatesData(applicable.Where(package => passes(package.Component)).ToList<TorritixUpdatePackageInfo>());
        }

        public async Task<UpdatesDownloadResult> DownloadUpdatesAsync(List<TorritixUpdatePackageInfo> packages, CancellationToken cancellationToken,
            IProgress<OperationProgress> progress, ProxyInfo proxy, Uri serviceUri, Dictionary<string, object> extendedParameters)
        {
            Directory.CreateDirectory(DownloadFolder);
            var results = new List<UpdateComponentDownloadResult>();
            foreach (CatalogPackage package in packages)
            {
                cancellationToken.ThrowIfCancellationRequested();
                DownloadResultCode code = DownloadResultCode.Success;
                try
                {
                    using (var source = File.OpenRead(Path.Combine(CatalogFolder, package.File)))
                    using (var target = File.Create(Path.Combine(DownloadFolder, package.File)))
                    {
                        await source.CopyToAsync(target, cancellationToken);
                    }
                }
                catch (IOException)
                {
                    code = DownloadResultCode.Failed;
                }
                results.Add(new UpdateComponentDownloadResult(package, code));
            }
            return new UpdatesDownloadResult(results);
        }

        public async Task<ExtendedUpdatesApplyResult> ApplyUpdatesAsync(List<TorritixUpdatePackageInfo> packages, CancellationToken cancellationToken,
            bool autoReboot, IProgress<OperationProgress> progress, ProxyInfo proxy, Uri serviceUri, Dictionary<string, object> extendedParameters,
            bool isResume = false)
        {
            Dictionary<string, string> inventory = ReadInventory();
            var results = new List<UpdateComponentApplyResult>();
            foreach (CatalogPackage package in packages)
            {
                cancellationToken.ThrowIfCancellationRequested();
                inventory[package.Name] = package.Version;
                await File.WriteAllTextAsync(InventoryFile, JsonConvert.SerializeObject(inventory, Formatting.Indented));
                results.Add(new UpdateComponentApplyResult(package,
                    package.RebootRequired ? ExtensibleApplyResultCode.InstalledPendingReboot : ExtensibleApplyResultCode.Installed));
            }
            var applyResult = new ExtendedUpdatesApplyResult(results);
            if (applyResult.IsRebootRequired)
            {
                ServiceCfg.UpdateScheduler.CurrentUpdateState = ServiceStateMonitor.ServiceStates.RebootNeeded;
            }
            return applyResult;
        }

        /// <summary>
        ///     The catalog packages newer than the installed version of their component.
        /// </summary>
        private static async Task<List<CatalogPackage>> ScanAsync(CancellationToken cancellationToken)
        {
            List<CatalogPackage> catalog;
            try
            {
                catalog = JsonConvert.DeserializeObject<List<CatalogPackage>>(
                    await File.ReadAllTextAsync(Path.Combine(CatalogFolder, "catalog.json"), cancellationToken));
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException)
            {
                throw new RemoteDownloadException($"Cannot read the update catalog: {ex.Message}", ex);
            }

            Dictionary<string, string> inventory = ReadInventory();
            foreach (CatalogPackage package in catalog)
            {
                package.Component.IsInventoryComponent = inventory.ContainsKey(package.Name);
            }
            return catalog.Where(package => !inventory.TryGetValue(package.Name, out string installed)
                                            || Version.Parse(package.Version) > Version.Parse(installed)).ToList();
        }

        private static Dictionary<string, string> ReadInventory()
        {
            return File.Exists(InventoryFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(InventoryFile))
                : new Dictionary<string, string>();
        }

        /// <summary>
        ///     A package as the catalog describes it.
        /// </summary>
        private sealed class CatalogPackage : TorritixUpdatePackageInfo
        {
            public string Version { get; set; }

            public string File { get; set; }

            public bool Mandatory { get; set; }

            public bool RebootRequired { get; set; }

            public SoftwareComponentFilter Component { get; set; } = new SoftwareComponentFilter();
        }
    }
}
