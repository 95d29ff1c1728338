/*
 * Runs Updater's release check and settings backup against real folders. Each test instance gets
 * its own temporary release folder, which Dispose deletes. The callback-based CanUpdate is turned
 * into a blocking call with a time limit.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using ASE.Squirrel;
using Xunit;

namespace ASE.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests from seeing each other's packages, since xUnit
        /// builds one instance per test.
        /// </summary>
        readonly string _releases = Path.Combine(Path.GetTempPath(), "ase-releases-" + Guid.NewGuid());

        public void Dispose()
        {
            if (Directory.Exists(_releases))
                Directory.Delete(_releases, true);
        }

        static Tuple<bool, string> CanUpdate(string url)
        {
            Tuple<bool, string> answer = null;
            var done = new ManualResetEventSlim();
            Updater.GetOrCreate().CanUpdate(url, (canUpdate, error) =>
            {
                answer = Tuple.Create(canUpdate, error);
                done.Set();
            });
            // Fails the test after ten seconds rather than hanging if the callback never comes.
            Assert.True(done.Wait(10000));
            return answer;
        }

        [Fact]
        public void CanUpdateFindsAReleaseWhenNothingIsInstalled()
        {
            Directory.CreateDirectory(_releases);
            // An empty file is enough: the check reads the version from the name, 1.2.0 after the
            // last dash, and does not open the package.
            File.WriteAllText(Path.Combine(_releases, "App-1.2.0.nupkg"), "");

            Assert.Equal(Tuple.Create(true, (string)null), CanUpdate(_releases));
        }

        [Fact]
        public void CanUpdateReportsAMissingReleaseFolder()
        {
            // The folder is never created, so the check fails and its error text names the path.
            Tuple<bool, string> answer = CanUpdate(_releases);

            Assert.False(answer.Item1);
            Assert.Contains(_releases, answer.Item2);
        }

        [Fact]
        public void RestoreSettingsBringsBackTheBackedUpConfig()
        {
            string configPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            string backupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetEntryAssembly().GetName().Name);
            Directory.CreateDirectory(Path.GetDirectoryName(configPath));
            Directory.CreateDirectory(backupFolder);
            File.WriteAllText(configPath, "<configuration />");
            try
            {
                Updater.BackupSettings();
                File.Delete(configPath);
                Updater.RestoreSettings();

                Assert.Equal("<configuration />", File.ReadAllText(configPath));
                // Restoring consumes the backup, so last.config in the per-program folder under
                // LocalApplicationData is gone afterwards.
                Assert.False(File.Exists(Path.Combine(backupFolder, "last.config")));
            }
            finally
            {
                File.Delete(configPath);
            }
        }
    }
}
