/*
 * Checks a Squirrel release feed and installs newer releases, either after asking the user or with
 * only a notice, and it can also just report whether an update exists. A single shared instance
 * holds the IsUpdating flag. While an install runs, it blocks closing of the main window by
 * hooking the window's Closing event and unhooking it afterwards. After a successful install,
 * BackupSettings copies the per-user config file to a fixed place. On a later start,
 * RestoreSettings copies it back into the config path of the running version and deletes the copy.
 * Errors from the feed and the install are caught and shown in an error box rather than thrown.
 */
using System;
using System.Threading.Tasks;
using Squirrel;

namespace ASE.Squirrel
{
    using ASE.Wpf.Libraries;
    using System.ComponentModel;
    using System.Configuration;
    using System.IO;
    using System.Reflection;
    using System.Windows;

    public sealed class Updater
    {
        /// <summary>
        /// The one instance handed out by GetOrCreate, created on its first call.
        /// </summary>
        static Updater _instance;
        
        /// <summary>
        /// Saves the current per-user settings file so that a newly installed version can pick it
        /// up through RestoreSettings.
        /// </summary>
        public static void BackupSettings()
        {
            try
            {
                // PerUserRoamingAndLocal gives the user.config path, whose folder includes the
                // assembly version, so each installed version reads settings from a different
                // folder.
                string configPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                if (File.Exists(configPath))
                {
                    // The copy goes to a version-independent place, last.config in a folder named
                    // after the entry assembly under LocalApplicationData, and overwrites any
                    // earlier copy.
                    string fullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetEntryAssembly().GetName().Name, "last.config");
                    File.Copy(configPath, fullPath, true);
                }
            }
            catch (Exception ex)
            {
                // Failures are shown in an error box and not rethrown to the update code that
                // called this.
                WpfHelper.Error(ex.Message);
            }
        }

        /// <summary>
        /// Meant to run at startup: moves a saved last.config into the config path of the version
        /// now running.
        /// </summary>
        public static void RestoreSettings()
        {
            try
            {
                string configPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                string fullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetEntryAssembly().GetName().Name, "last.config");
                // With no saved copy, the current settings are left untouched.
                if (!File.Exists(fullPath))
                {
                    return;
                }
                // The new version's config folder may not exist yet, and File.Copy needs the
                // target folder.
                Directory.CreateDirectory(Path.GetDirectoryName(configPath));
                File.Copy(fullPath, configPath, true);
                // Deleting the copy makes the restore happen once, so settings the user changes
                // later are not overwritten on the next start.
                File.Delete(fullPath);
            }
            catch (Exception ex)
            {
                WpfHelper.Error(ex.Message);
            }
        }

        /// <summary>
        /// Set and cleared only by UpdateAsync; BackgroundUpdateAsync and CanUpdate neither read
        /// nor set it.
        /// </summary>
        public bool IsUpdating { get; private set; } = false;

        /// <summary>
        /// Returns the same instance on every call after the first.
        /// </summary>
        public static Updater GetOrCreate()
        {
            if (_instance == null)
                _instance = new Updater();
            return _instance;
        }

        /// <summary>
        /// Shown by the closing handler when the user tries to close the main window during an
        /// update.
        /// </summary>
        public string CanNotAbortMessage { get; set; } = "Checking for updates to the application. Please wait for a little while";

        public string ConfirmUpdateMessage { get; set; } = "A new version was found. Would you like to update?";
        public string ConfirmUpdateTitle { get; set; } = "Update";
        /// <summary>
        /// Shown when a check finds nothing newer; a blank or whitespace value turns the message
        /// off.
        /// </summary>
        public string NoUpdateMessage { get; set; } = "was no application update.";

        /// <summary>
        /// Guards the check-and-set of IsUpdating so that only one UpdateAsync call goes ahead.
        /// </summary>
        readonly object _syncObject = new object();

        private Updater() { }

#pragma warning disable CS1998
        /// <summary>
        /// Returns at once if an update is already running. Otherwise it checks the feed, asks the
        /// user (or, with isBackground, only tells them), installs, and calls callback with true
        /// only when UpdateApp finished.
        /// </summary>
        public async void UpdateAsync(string url, Action<bool> callback, bool isBackground = false)
        {
            // double check flag 적용
            bool bLock = false;
            // The first test skips the lock when an update is clearly running; the second test
            // inside the lock stops two callers that both passed the first test from both
            // starting.
            if (!IsUpdating)
            {
                lock (_syncObject)
                {
                    if (!IsUpdating)
                    {
                        bLock = true;
                        IsUpdating = true;
                    }
                }
            }
            // A caller that lost the race returns without calling callback.
            if (!bLock)
                return;
            
            // Hooked on the UI thread; from here until the finally, every attempt to close the
            // main window is cancelled.
            WpfHelper.InvokeUIThread(() =>
            {
                Application.Current.MainWindow.Closing += _closingEvent;
            });
            // The check and install run on a thread-pool thread, so the dialogs below reach the UI
            // through blocking Dispatcher.Invoke calls.
            await Task.Run(async () =>
            {
                bool isUpdateSuccess = false;
                try
                {
                    using (var mgr = new global::Squirrel.UpdateManager(url))
                    {
                        bool canUpdate = false;
                        var updateInfo = await mgr.CheckForUpdate();
                        // With no installed version, any release on the feed counts as an update.
                        // Otherwise the versions are compared: installed 1.2.0 against feed 1.3.0
                        // gives true, and 1.3.0 against 1.3.0 gives false.
                        if (updateInfo.CurrentlyInstalledVersion == null)
                        {
                            if (updateInfo.FutureReleaseEntry != null)
                            {
                                canUpdate = true;
                            }
                        }
                        else if (updateInfo.CurrentlyInstalledVersion.Version < updateInfo.FutureReleaseEntry.Version)
                        {
                            canUpdate = true;
                        }

                        if (canUpdate)
                        {
                            //업데이트 적용
                            string msg = $"v{updateInfo.FutureReleaseEntry.Version}\r\n{ConfirmUpdateMessage}";
                            bool doUpdate = false;
                            // In background mode the install is not optional; the box only
                            // informs. Because Alert waits for OK, the install starts only after
                            // the box is dismissed.
                            if (isBackground)
                            {
                                doUpdate = true;
                                WpfHelper.Alert(msg, ConfirmUpdateTitle);
                            }
                            else
                            {
                                // Confirm blocks this thread until Yes or No is clicked, so
                                // doUpdate holds the answer before it is read below.
                                WpfHelper.Confirm(msg, ConfirmUpdateTitle, btnYes =>
                                {
                                    doUpdate = btnYes;
                                });
                            }

                            if (doUpdate)
                            {
                                // isUpdateSuccess is set only after UpdateApp returns, so a throw
                                // during the install leaves it false.
                                await mgr.UpdateApp();
                                // The settings copy is made right after the install so that the
                                // new version can restore it when it starts.
                                isUpdateSuccess = true;
                                // save last setting
                                BackupSettings();
                            }
                        }
                        else
                        {
                            // 업데이트 할것 없음.
                            if (!string.IsNullOrWhiteSpace(NoUpdateMessage))
                                WpfHelper.Info(NoUpdateMessage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Feed and install errors end here, and the finally still runs.
                    WpfHelper.Error($"Update Error: {ex.Message}");
                }
                finally
                {
                    // Cleared before the callback runs, so the callback may start another update.
                    IsUpdating = false;
                    WpfHelper.InvokeUIThread(() =>
                    {
                        Application.Current.MainWindow.Closing -= _closingEvent;
                    });
                    // Runs on the thread-pool thread, not on the UI thread.
                    callback(isUpdateSuccess);
                }
            });
        }

        /// <summary>
        /// Only checks for an update. callback gets (true, null) when a newer release exists,
        /// (false, message) when the check threw, and (false, null) otherwise.
        /// </summary>
        public async void CanUpdate(string url, Action<bool, string> callback)
        {
            await Task.Run(async () =>
            {
                bool canUpdate = false;
                string errorMessage = null;
                try
                {
                    using (var mgr = new global::Squirrel.UpdateManager(url))
                    {
                        var updateInfo = await mgr.CheckForUpdate();
                        if (updateInfo.CurrentlyInstalledVersion == null)
                        {
                            if (updateInfo.FutureReleaseEntry != null)
                            {
                                canUpdate = true;
                            }
                        }
                        else if (updateInfo.CurrentlyInstalledVersion.Version < updateInfo.FutureReleaseEntry.Version)
                        {
                            canUpdate = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                }
                // A throwing callback is shown in an error box instead of escaping the task.
                try
                {
                    callback(canUpdate, errorMessage);
                }
                catch (Exception ex)
                {
                    WpfHelper.Error($"Update Error: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Installs any newer release without asking or showing messages; the callback gets the
        /// install's progress in percent.
        /// </summary>
        public async void BackgroundUpdateAsync(string url, Action<int> callback = null)
        {
            // Closing is hooked on the caller's thread here and unhooked in the finally, even when
            // the check fails.
            try
            {
                Application.Current.MainWindow.Closing += _closingEvent;
                bool canUpdate = false;
                await Task.Run(async () =>
                {
                    using (var mgr = new global::Squirrel.UpdateManager(url))
                    {
                        var updateInfo = await mgr.CheckForUpdate();
                        if (updateInfo.CurrentlyInstalledVersion == null)
                        {
                            if (updateInfo.FutureReleaseEntry != null)
                            {
                                canUpdate = true;
                            }
                        }
                        else if (updateInfo.CurrentlyInstalledVersion.Version < updateInfo.FutureReleaseEntry.Version)
                        {
                            canUpdate = true;
                        }
                        if (canUpdate)
                        {
                            // IsUpdating is not set on this path, so UpdateAsync does not see this
                            // install as running.
                            await mgr.UpdateApp(callback);
                            // save last setting
                            BackupSettings();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                WpfHelper.Error($"Update Error: {ex.Message}");
            }
            finally
            {
                Application.Current.MainWindow.Closing -= _closingEvent;
            }
        }

        /// <summary>
        /// While hooked, cancels every close of the main window and tells the user why.
        /// </summary>
        private void _closingEvent(object s, CancelEventArgs e)
        {
            e.Cancel = true;
            WpfHelper.Warning(CanNotAbortMessage);
        }
#pragma warning restore CS1998

        /// <summary>
        /// Registers handlers for Squirrel's lifecycle events, using an UpdateManager that is
        /// disposed once HandleEvents returns.
        /// </summary>
        public void HandleEvents(string url)
        {
            try
            {
                using (var mgr = new global::Squirrel.UpdateManager(url))
                {
                    // Three of the hooks remove this executable's shortcut, one is passed as null,
                    // and the last, which takes no argument, does nothing.
                    global::Squirrel.SquirrelAwareApp.HandleEvents(v => { mgr.RemoveShortcutForThisExe(); },
                                                           v => { mgr.RemoveShortcutForThisExe(); },
                                                           null,
                                                           v => { mgr.RemoveShortcutForThisExe(); },
                                                           () => { });
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in an error box rather than stopping startup.
                WpfHelper.Error($"Update Handle Error: {ex.Message}");
            }
        }
    }
}
