// Stand-in for MPModel.Tools.Wpf.CrossThreadUtility of the host's MPModel library: runs code on
// the WPF dispatcher and waits for it (synchronous), or at once when already on the dispatcher's
// thread or when there is no application.
using System;
using System.Windows;
using System.Windows.Threading;

namespace MPModel.Tools.Wpf
{
    public static class CrossThreadUtility
    {
        public static void InvokeAction(Action action)
        {
            InvokeAction(DispatcherPriority.Normal, action);
        }

        public static void InvokeAction(DispatcherPriority priority, Action action)
        {
            var application = Application.Current;
            var dispatcher = application != null ? application.Dispatcher : null;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }
            dispatcher.Invoke(action, priority);
        }

        public static T InvokeAction<T>(Func<T> function)
        {
            T result = default(T);
            InvokeAction(() => { result = function(); });
            return result;
        }
    }
}
