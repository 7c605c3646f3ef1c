using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Torritix.Obviria.Configuration;
using Xunit;

// Every test points OBVIRIA_DATA at a folder of its own, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Obviria.UpdateScheduler.Tests
{
    /// <summary>
    /// A fresh data folder for one test, removed afterwards.
    /// </summary>
    public class DataFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "obviria-" + Guid.NewGuid().ToString("N"));

        public DataFolder()
        {
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("OBVIRIA_DATA", Path);
        }

        /// <summary>
        /// Stores a value as a user or the service would, under the settings type and property name.
        /// </summary>
        public static void Set<T>(Type settings, string name, T value)
        {
            ConfigManager.GetHandler(settings).Set<T>(value, name);
        }

        public void Registry(params (string Path, object Value)[] values)
        {
            File.WriteAllText(DataFile("registry.json"), new JObject(values.Select(v => new JProperty(v.Path, v.Value))).ToString());
        }

        /// <summary>
        /// Fills the folder with the README's example machine: settings, registry, catalog and inventory.
        /// </summary>
        public void CopyExample()
        {
            string example = System.IO.Path.Combine(AppContext.BaseDirectory, "../../../../stubs/example");
            foreach (string file in Directory.GetFiles(example, "*", SearchOption.AllDirectories))
            {
                string target = DataFile(System.IO.Path.GetRelativePath(example, file));
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public string Installed(string component) => (string)JObject.Parse(File.ReadAllText(DataFile("inventory.json")))[component];

        public string Notifications() => File.Exists(DataFile("notifications.jsonl")) ? File.ReadAllText(DataFile("notifications.jsonl")) : "";

        /// <summary>
        /// Starts the action with a package file that is a pipe, so its download waits for this
        /// side; checks that a second Start is refused meanwhile, then stops the action.
        /// </summary>
        internal AutoUpdateActionResult StopDuringDownload(IScheduledAction action)
        {
            string package = DataFile("catalog/audio-driver-6.0.1.pkg");
            File.Delete(package);
            Process.Start("mkfifo", package).WaitForExit();
            var run = Task.Run(() => (AutoUpdateActionResult)action.Start());
            // Opening the pipe waits until the download opens it for reading.
            var writer = Task.Run(() => new FileStream(package, FileMode.Open, FileAccess.Write));
            Assert.True(writer.Wait(TimeSpan.FromSeconds(30)));

            Assert.Equal(AutoUpdateActionResultCode.ActionInProgress, ((AutoUpdateActionResult)action.Start()).Code);
            action.Stop();
            writer.Result.Dispose();
            return run.Result;
        }

        /// <summary>
        /// Starts the action with unreadable settings, so even the end of its run throws, then
        /// starts it again with the settings back.
        /// </summary>
        internal AutoUpdateActionResult StartAgainAfterAFailedEnd(IScheduledAction action)
        {
            string settings = File.ReadAllText(DataFile("settings.json"));
            File.WriteAllText(DataFile("settings.json"), "not settings");
            Assert.ThrowsAny<Exception>(() => action.Start());
            File.WriteAllText(DataFile("settings.json"), settings);
            using (action)
            {
                return (AutoUpdateActionResult)action.Start();
            }
        }

        public string DataFile(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("OBVIRIA_DATA", null);
            Environment.SetEnvironmentVariable("OBVIRIA_METERED", null);
            Environment.SetEnvironmentVariable("OBVIRIA_USER_BUSY", null);
            Directory.Delete(Path, true);
        }
    }
}
