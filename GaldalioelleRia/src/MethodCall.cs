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
        private delegate void ComplateCallBack(object result, System.Action<object> callBack);
        static MethodCall()
        {
            OnComplate += (obj, callBack) =>
            {
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    callBack(obj);
                });
            }; 
        }
        /// <summary>
        /// Each result goes to the callback of its own Invoke, also when a second Invoke comes
        /// before the first finishes.
        /// </summary>
        public static void Invoke(System.Func<object> action, System.Action<object> callback)
        {
            ThreadStart start = new ThreadStart(
                () => 
                {
                    // An action that throws hands false to the callback (the callers' functions
                    // return whether the book opened), instead of ending the application.
                    object result = false;
                    try
                    {
                        result = action();
                    }
                    catch (Exception)
                    {
                    }
                    OnComplate(result, callback);
                }
                );
            var td = new Thread(start);
            td.Start();
        }
    }
}
