using System;

namespace Galdalio.elleRia
{
    using System.Threading;

    /// <summary>
    /// Runs a function on a new background thread and hands its result to a callback on the UI
    /// dispatcher, so the callback may touch controls.
    /// </summary>
    public static class MethodCall
    {
        private static event ComplateCallBack OnComplate;
        private delegate void ComplateCallBack(object result);
        private static System.Action<object> _callBack;
        static MethodCall()
        {
            OnComplate += (obj) =>
            {
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    _callBack(obj);
                });
            }; 
        }
        /// <summary>
        /// The callback is kept in one static field, so a second Invoke before the first finishes
        /// makes both results go to the newer callback.
        /// </summary>
        public static void Invoke(System.Func<object> action, System.Action<object> callback)
        {
            _callBack = callback;
            ThreadStart start = new ThreadStart(
                () => 
                {
                    // An exception thrown by the action escapes on the worker thread and the
                    // callback is never called.
                    OnComplate(action());
                }
                );
            var td = new Thread(start);
            td.Start();
        }
    }
}
