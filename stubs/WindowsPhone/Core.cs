// Stand-in of the Windows Phone 7 platform (Silverlight for Windows Phone): dependency
// properties, the one UI dispatcher and its timer. No layout and no drawing; the phone host
// (stubs/PhoneHost) runs the dispatcher loop and moves its clock.
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback) { }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }
        public object DefaultValue { get; }
        public PropertyChangedCallback PropertyChangedCallback { get; }
    }

    public class DependencyPropertyChangedEventArgs
    {
        public DependencyPropertyChangedEventArgs(object newValue) { NewValue = newValue; }
        public object NewValue { get; }
    }

    public class DependencyProperty
    {
        private static readonly List<DependencyProperty> registered = new List<DependencyProperty>();

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            var dp = new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, Metadata = typeMetadata };
            lock (registered) registered.Add(dp);
            return dp;
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }

        internal object DefaultValue
        {
            get
            {
                if (Metadata != null && Metadata.DefaultValue != null) return Metadata.DefaultValue;
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }

        /// <summary>The property registered under this name by the type or one of its bases.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            lock (registered)
                for (Type t = type; t != null; t = t.BaseType)
                    foreach (var dp in registered)
                        if (dp.OwnerType == t && dp.Name == name) return dp;
            return null;
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher => Deployment.Current.Dispatcher;

        public object GetValue(DependencyProperty dp)
        {
            return values.TryGetValue(dp, out object v) ? v : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            if (!Equals(old, value))
                dp.Metadata?.PropertyChangedCallback?.Invoke(this, new DependencyPropertyChangedEventArgs(value));
        }
    }

    public class Deployment : DependencyObject
    {
        private static readonly Deployment current = new Deployment();
        private readonly Dispatcher dispatcher = new Dispatcher();
        public static Deployment Current => current;
        public new Dispatcher Dispatcher => dispatcher;
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The phone's one UI dispatcher: BeginInvoke from any thread queues; the host's main thread
    /// runs the queue (RunPending) and owns the clock that DispatcherTimer ticks on.
    /// </summary>
    public class Dispatcher
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        private int pendingOperations;

        /// <summary>The UI thread: the host's thread that runs the queue.</summary>
        public Thread Thread { get; set; }

        /// <summary>The clock that timers tick on; the host moves it on.</summary>
        public DateTime Now { get; private set; } = DateTime.Now;

        public bool CheckAccess() => Thread == null || Thread == System.Threading.Thread.CurrentThread;

        public void BeginInvoke(Action a)
        {
            lock (queue) { queue.Enqueue(a); Monitor.PulseAll(queue); }
        }

        /// <summary>True while nothing is queued and no asynchronous web operation is pending.</summary>
        public bool IsIdle
        {
            get { lock (queue) return queue.Count == 0 && pendingOperations == 0; }
        }

        internal void OperationStarted() { lock (queue) pendingOperations++; }
        internal void OperationCompleted() { lock (queue) { pendingOperations--; Monitor.PulseAll(queue); } }

        /// <summary>Runs what is queued now and what that queues; returns how many ran.</summary>
        public int RunPending()
        {
            int n = 0;
            while (true)
            {
                Action a;
                lock (queue)
                {
                    if (queue.Count == 0) return n;
                    a = queue.Dequeue();
                }
                a();
                n++;
            }
        }

        /// <summary>Blocks until something is queued or the timeout passes.</summary>
        public void WaitForWork(int milliseconds)
        {
            lock (queue) if (queue.Count == 0) Monitor.Wait(queue, milliseconds);
        }

        /// <summary>Moves the clock on, ticking each running timer as often as its interval passes.</summary>
        public void Advance(TimeSpan span)
        {
            DateTime end = Now + span;
            while (true)
            {
                DispatcherTimer next = null;
                foreach (var t in Timers.ToArray())
                    if (t.IsEnabled && t.Due <= end && (next == null || t.Due < next.Due)) next = t;
                if (next == null) break;
                if (next.Due > Now) Now = next.Due;
                next.Due = Now + (next.Interval > TimeSpan.Zero ? next.Interval : TimeSpan.FromMilliseconds(1));
                next.RaiseTick();
                RunPending();
            }
            Now = end;
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher dispatcher = System.Windows.Deployment.Current.Dispatcher;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        internal DateTime Due;
        public event EventHandler Tick;

        public void Start()
        {
            IsEnabled = true;
            Due = dispatcher.Now + Interval;
            lock (dispatcher.Timers) if (!dispatcher.Timers.Contains(this)) dispatcher.Timers.Add(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            lock (dispatcher.Timers) dispatcher.Timers.Remove(this);
        }

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Posts to the dispatcher, so WebClient completions arrive on the UI thread as on the phone;
    /// counts the web operations still pending so that the host can wait for them.
    /// </summary>
    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;
        public DispatcherSynchronizationContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }
        public override void Post(SendOrPostCallback d, object state) => dispatcher.BeginInvoke(() => d(state));
        public override void OperationStarted() => dispatcher.OperationStarted();
        public override void OperationCompleted() => dispatcher.OperationCompleted();
        public override SynchronizationContext CreateCopy() => this;
    }
}
