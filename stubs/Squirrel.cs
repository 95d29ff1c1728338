// Stand-in for Squirrel (squirrel.windows), which the NuGet registry here does not serve: the
// members that ASE.Squirrel.Updater calls, working on folders of this machine. A release folder
// holds packages named <name>-<version>.nupkg (zip files); the program's install root is the
// parent of its own folder, with each version in app-<version>/ and the installed packages in
// packages/.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Squirrel
{
    public class ReleaseEntry
    {
        public ReleaseEntry(string filePath, Version version)
        {
            FilePath = filePath;
            Version = version;
        }

        public string FilePath { get; }

        public Version Version { get; }
    }

    public class UpdateInfo
    {
        public UpdateInfo(ReleaseEntry currentlyInstalledVersion, ReleaseEntry futureReleaseEntry)
        {
            CurrentlyInstalledVersion = currentlyInstalledVersion;
            FutureReleaseEntry = futureReleaseEntry;
        }

        /// <summary>
        /// Null when no package is installed, that is when the program is not an install.
        /// </summary>
        public ReleaseEntry CurrentlyInstalledVersion { get; }

        /// <summary>
        /// The newest release, or the installed one when the release folder holds none newer.
        /// </summary>
        public ReleaseEntry FutureReleaseEntry { get; }
    }

    public class UpdateManager : IDisposable
    {
        private readonly string _releaseFolder;
        private readonly string _rootDirectory;

        public UpdateManager(string urlOrPath)
        {
            _releaseFolder = urlOrPath;
            _rootDirectory = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        }

        private string PackagesDirectory => Path.Combine(_rootDirectory, "packages");

        /// <summary>
        /// A missing release folder throws DirectoryNotFoundException.
        /// </summary>
        public Task<UpdateInfo> CheckForUpdate()
        {
            return Task.Run(() =>
            {
                ReleaseEntry installed = Directory.Exists(PackagesDirectory) ? Newest(PackagesDirectory) : null;
                ReleaseEntry newest = Newest(_releaseFolder);
                if (newest == null || (installed != null && newest.Version <= installed.Version))
                    newest = installed;
                return new UpdateInfo(installed, newest);
            });
        }

        /// <summary>
        /// Installs the newest release into app-&lt;version&gt;, reporting progress in percent, and
        /// returns it; with nothing newer it installs nothing.
        /// </summary>
        public async Task<ReleaseEntry> UpdateApp(Action<int> progress = null)
        {
            UpdateInfo updateInfo = await CheckForUpdate();
            ReleaseEntry release = updateInfo.FutureReleaseEntry;
            if (release == null || release == updateInfo.CurrentlyInstalledVersion)
                return release;

            progress?.Invoke(0);
            Directory.CreateDirectory(PackagesDirectory);
            string package = Path.Combine(PackagesDirectory, Path.GetFileName(release.FilePath));
            File.Copy(release.FilePath, package, true);
            progress?.Invoke(50);
            string appDirectory = Path.Combine(_rootDirectory, "app-" + release.Version);
            if (Directory.Exists(appDirectory))
                Directory.Delete(appDirectory, true);
            ZipFile.ExtractToDirectory(package, appDirectory);
            progress?.Invoke(100);
            return release;
        }

        public void RemoveShortcutForThisExe()
        {
            string exeName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            string shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), exeName + ".lnk");
            if (File.Exists(shortcut))
                File.Delete(shortcut);
        }

        public void Dispose()
        {
        }

        private static ReleaseEntry Newest(string folder)
        {
            return Directory.GetFiles(folder, "*.nupkg")
                .Select(ParsePackage)
                .Where(entry => entry != null)
                .OrderByDescending(entry => entry.Version)
                .FirstOrDefault();
        }

        private static ReleaseEntry ParsePackage(string filePath)
        {
            string name = Path.GetFileNameWithoutExtension(filePath);
            Version version;
            return Version.TryParse(name.Substring(name.LastIndexOf('-') + 1), out version) ? new ReleaseEntry(filePath, version) : null;
        }
    }

    public static class SquirrelAwareApp
    {
        /// <summary>
        /// Calls the action that the program's command line asks for: --squirrel-install,
        /// --squirrel-updated, --squirrel-obsolete or --squirrel-uninstall followed by a version, or
        /// --squirrel-firstrun.
        /// </summary>
        public static void HandleEvents(Action<Version> onInitialInstall, Action<Version> onAppUpdate, Action<Version> onAppObsoleted, Action<Version> onAppUninstall, Action onFirstRun)
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length; i++)
            {
                Action<Version> handler;
                switch (args[i])
                {
                    case "--squirrel-install": handler = onInitialInstall; break;
                    case "--squirrel-updated": handler = onAppUpdate; break;
                    case "--squirrel-obsolete": handler = onAppObsoleted; break;
                    case "--squirrel-uninstall": handler = onAppUninstall; break;
                    case "--squirrel-firstrun": onFirstRun?.Invoke(); continue;
                    default: continue;
                }
                if (handler != null && i + 1 < args.Length)
                    handler(Version.Parse(args[++i]));
            }
        }
    }
}
