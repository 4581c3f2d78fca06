/*
 * Shows a BusyIndicator as busy while work runs on a thread-pool task, and gives the work a
 * callback that runs steps on the indicator's UI thread through Dispatcher.Invoke, waiting for
 * each to finish. Run returns without waiting for the work.
 */
using Xceed.Wpf.Toolkit;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace XwaInstallerLibCore
{
    public static class BusyAction
    {
        public static void Run(BusyIndicator busyIndicator, Action action)
        {
            // Adapts a plain action to the callback form; the UI-thread invoker it is handed goes
            // unused.
            Run(busyIndicator, dispatcher => action());
        }

        public static void Run(BusyIndicator busyIndicator, Action<Action<Action>> action)
        {
            if (busyIndicator == null)
            {
                throw new ArgumentNullException("busyIndicator");
            }

            // These are set directly, so the caller must be on the indicator's thread.
            busyIndicator.BusyContent = string.Empty;
            busyIndicator.IsBusy = true;

            Action<Action> dispatcherAction = a => busyIndicator.Dispatcher.Invoke(a);
            _ = Task.Factory.StartNew(state =>
            {
                Action<Action> dispatcherInvoke = (Action<Action>)state;

                dispatcherInvoke(() =>
                {
                    busyIndicator.IsBusy = true;
                });

                try
                {
                    action(dispatcherInvoke);
                }
                catch (Exception ex)
                {
                    // Any exception is shown in full over the main window, then control falls
                    // through to clear the busy state below.
                    dispatcherInvoke(() =>
                    {
                        _ = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,
                            ex.ToString(),
                            "Press Ctrl+C to copy the text",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    });
                }

                dispatcherInvoke(() =>
                {
                    busyIndicator.IsBusy = false;
                });
            }, dispatcherAction);
        }
    }
}
