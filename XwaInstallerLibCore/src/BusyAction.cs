/*
 * Runs a piece of work on a background task while a WPF BusyIndicator is shown, and hands the work
 * a callback that runs UI updates through the indicator's dispatcher. Without an indicator, the
 * work runs synchronously on the caller. Exceptions from the work are shown in a message box, and
 * the indicator is cleared afterwards.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace XwaInstallerLibCore
{
    public static class BusyAction
    {
        public static void Run(BusyIndicator busyIndicator, Action action)
        {
            Run(busyIndicator, dispatcher => { action(); });
        }

        public static void Run(BusyIndicator busyIndicator, Action<Action<Action>> action)
        {
            // A null indicator runs the action on the calling thread with a callback that invokes
            // directly, and Run returns only when the action ends.
            if (busyIndicator == null)
            {
                action(a => { a(); });
                return;
            }

            busyIndicator.BusyContent = string.Empty;
            busyIndicator.IsBusy = true;

            Action<Action> dispatcher = a => { busyIndicator.Dispatcher.Invoke(a); };

            // Run returns as soon as the task starts, so the caller sees the work finish only
            // through IsBusy going false.
            Task.Factory.StartNew(state =>
            {
                var dispatcherInvoker = (Action<Action>)state;
                dispatcherInvoker(() => { busyIndicator.IsBusy = true; });

                try
                {
                    action(dispatcherInvoker);
                }
                catch (Exception ex)
                {
                    dispatcherInvoker(() =>
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, ex.ToString(), "Press Ctrl+C to copy the text", MessageBoxButton.OK, MessageBoxImage.Hand);
                    });
                }

                dispatcherInvoker(() => { busyIndicator.IsBusy = false; });
            }, dispatcher);
        }
    }
}
