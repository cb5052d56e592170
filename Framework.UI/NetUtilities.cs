using System;
using System.Windows;

namespace Framework.UI
{
    /// <summary>Runs work on the application's dispatcher.</summary>
    public static class NetUtilities
    {
        /// <summary>Runs the action on Application.Current's dispatcher and waits for it; directly when already on its thread.</summary>
        public static void InvokeIfNecessary(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>Queues the action on Application.Current's dispatcher; runs it directly when already on its thread.</summary>
        public static void BeginInvokeIfNecessary(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }
    }
}
