/*
 * Static helpers for message boxes, dispatcher marshalling, a one-shot timer, and shutting down or
 * restarting the app. Every dialog goes through InvokeUIThread. On the UI thread it runs the code
 * directly; on any other thread it blocks on Dispatcher.Invoke, so callers on worker threads wait
 * until the box is closed.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Threading;
using System.Timers;

public static class WpfHelper
{
    public static void Alert(string message, string subject = null, MessageBoxButton btn = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
    {
        InvokeUIThread(() =>
        {
            MessageBox.Show(message, subject, btn, icon);
        });
    }

    public static void Error(string message, string subject = null)
    {
        Alert(message, subject, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    public static void Info(string message, string subject = null)
    {
        Alert(message, subject, MessageBoxButton.OK, MessageBoxImage.Information);
    }

    public static void Warning(string message, string subject = null)
    {
        Alert(message, subject, MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    public static void Confirm(string message, string subject = null, Action<bool> callback = null)
    {
        Confirm(message, subject, callback, MessageBoxImage.Question);
    }

    /// <summary>
    /// The callback runs on the UI thread; an exception from it is shown as an error box instead of
    /// propagating.
    /// </summary>
    public static void Confirm(string message, string subject = null, Action<bool> callback = null, MessageBoxImage icon = MessageBoxImage.Question)
    {
        InvokeUIThread(() =>
        {
            bool result = false;
            try
            {
                result = MessageBox.Show(message, subject, MessageBoxButton.YesNo, icon) == MessageBoxResult.Yes;
                if (callback != null)
                    callback(result);
            }
            catch (Exception ex)
            {
                Error(ex.Message);
            }
        });
    }

    public static void ErrorConfirm(string message, string subject = null, Action<bool> callback = null)
    {
        Confirm(message, subject, callback, MessageBoxImage.Error);
    }

    public static void InvokeUIThread(Action fn)
    {
        // If Application.Current is null, IsUIThread is false and the null-conditional skips
        // Invoke, so fn does not run at all.
        if (!IsUIThread())
        {
            Application.Current?.Dispatcher.Invoke(fn);
            return;
        }
        fn();
    }

    public static void BeginInvokeUIThread(Action fn)
    {
        // Queues fn and returns without waiting for it.
        Application.Current?.Dispatcher.BeginInvoke(fn);
    }

   
    public static bool IsUIThread()
    {
        return Application.Current?.Dispatcher.Thread == Thread.CurrentThread;
    }

    public static void TimerAction(Action action, double interval)
    {
        // AutoReset false makes the timer fire once; action then runs on a thread-pool thread, so
        // UI work inside it needs InvokeUIThread.
        System.Timers.Timer timer = new System.Timers.Timer(interval);
        timer.AutoReset = false;
        ElapsedEventHandler handler = null;
        handler = (s, e) =>
        {
            // The handler detaches itself before running action.
            timer.Elapsed -= handler;
            handler = null;
            action();
        };
        timer.Elapsed += handler;
        timer.Start();
    }

    public static void Exit()
    {
        try
        {
            // Shutdown throws when called off the UI thread; in that case the fallback ends the
            // process with exit code 0.
            Application.Current.Shutdown();
        }
        catch
        {
            Environment.Exit(0);
        }
    }

    public static void Restart()
    {
        Restart(new ProcessStartInfo(Application.ResourceAssembly.Location));
    }

    public static void Restart(ProcessStartInfo startInfo)
    {
        // Both steps run on the UI thread so Shutdown succeeds; the new process is started before
        // this one exits.
        InvokeUIThread(() =>
        {
            Process.Start(startInfo);
            Exit();
        });
    }
}
