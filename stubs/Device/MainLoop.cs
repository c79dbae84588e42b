// Headless stand-in for the phone that hosts the app: its main thread (one loop that is the
// SynchronizationContext, the Device.BeginInvokeOnMainThread target and the Device.StartTimer
// clock) and the few platform services Xamarin.Forms asks a host for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using myOrder.DependencyServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<(DateTime Due, TimeSpan Every, Func<bool> Tick, bool Pending)> timers = new List<(DateTime, TimeSpan, Func<bool>, bool)>();
        int operations;
        bool busy, stopped;
        DateTime lastWork = DateTime.UtcNow;

        public Thread Thread { get; }
        public Action<Exception> Error { get; set; }
        public Action AfterWork { get; set; }
        /// <summary>How long nothing must happen before the app counts as idle (covers answers in flight).</summary>
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(100);
        public TimeSpan PendingTimer { get; set; } = TimeSpan.FromSeconds(2);

        public MainLoop()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
        public override void OperationStarted() { lock (gate) operations++; }
        public override void OperationCompleted() { lock (gate) { operations--; lastWork = DateTime.UtcNow; Monitor.PulseAll(gate); } }

        public void Enqueue(Action work) { lock (gate) { queue.Enqueue(work); Monitor.PulseAll(gate); } }

        /// <summary>A timer counts as pending work until its first tick when that comes within
        /// PendingTimer; after that (a clock ticking on) it runs in the background.</summary>
        public void StartTimer(TimeSpan every, Func<bool> tick) => AddTimer(every, tick, every <= PendingTimer);

        void AddTimer(TimeSpan every, Func<bool> tick, bool pending)
        {
            lock (gate) { timers.Add((DateTime.UtcNow + every, every, tick, pending)); Monitor.PulseAll(gate); }
        }

        /// <summary>Runs work on the loop and waits for its result (exceptions come back to the caller).</summary>
        public T Invoke<T>(Func<T> work)
        {
            if (Thread.CurrentThread == Thread) return work();
            T result = default; Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() => { try { result = work(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>Waits until nothing is queued, no async void operation or HTTP request is open, no short timer is pending
        /// and the loop has been quiet a moment; false when the limit passed first.</summary>
        public bool WaitIdle(TimeSpan limit)
        {
            var end = DateTime.UtcNow + limit;
            lock (gate)
                while (true)
                {
                    var now = DateTime.UtcNow;
                    if (queue.Count == 0 && !busy && operations == 0 && !timers.Any(x => x.Pending) && now - lastWork >= Quiet) return true;
                    if (now >= end) return false;
                    Monitor.Wait(gate, 20);
                }
        }

        public void Stop() { lock (gate) { stopped = true; Monitor.PulseAll(gate); } }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action next = null;
                lock (gate)
                {
                    while (next == null)
                    {
                        if (stopped) return;
                        var now = DateTime.UtcNow;
                        int t = timers.FindIndex(x => x.Due <= now);
                        if (t >= 0)
                        {
                            var timer = timers[t];
                            timers.RemoveAt(t);
                            next = () => { if (timer.Tick()) AddTimer(timer.Every, timer.Tick, false); };
                        }
                        else if (queue.Count > 0) next = queue.Dequeue();
                        else if (timers.Count > 0) Monitor.Wait(gate, timers.Min(x => x.Due) - now + TimeSpan.FromMilliseconds(1));
                        else Monitor.Wait(gate);
                    }
                    busy = true;
                }
                try { next(); AfterWork?.Invoke(); }
                catch (Exception e) { Error?.Invoke(e); }
                lock (gate) { busy = false; lastWork = DateTime.UtcNow; Monitor.PulseAll(gate); }
            }
        }
    }

    /// <summary>Xamarin.Forms' view of the host: main thread, timers, sizes; no network, no files.</summary>
    sealed class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;
        public PlatformServices(MainLoop loop) { this.loop = loop; }

        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        /// <summary>
        /// Platform and theme are fixed to Android and Light, where a phone reports the theme the
        /// user chose.
        /// </summary>
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => loop.Enqueue(action);
        public Ticker CreateTicker() => new LoopTicker(loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public string GetMD5Hash(string input) => GetHash(input);
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20, NamedSize.Title => 24, _ => 14 };
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Answers an empty stream without making any request, unlike a device, which downloads the
        /// URI, so images loaded from URIs come out empty.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
        /// <summary>
        /// Throws, unlike a device, which returns the app's own isolated store.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the headless device");
        /// <summary>
        /// Does nothing, unlike a phone, which hands the URI to another app such as the browser.
        /// </summary>
        public void OpenUriAction(Uri uri) { }
        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);
        public void QuitApplication() { }
        /// <summary>
        /// Every view measures 100 by 40 whatever the constraints, unlike a platform renderer,
        /// which measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
    }

    sealed class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        int generation;
        public LoopTicker(MainLoop loop) { this.loop = loop; }
        protected override void EnableTimer()
        {
            int mine = ++generation;
            loop.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (mine == generation) SendSignals(); return mine == generation; });
        }
        protected override void DisableTimer() => generation++;
    }

    sealed class DeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        /// <summary>
        /// The screen metrics are fixed (360 by 640 at scale 3), unlike a device, which reports its
        /// own display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    public sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The app's version question, answered from the app assembly's version.</summary>
    public sealed class AppVersionAndBuild : IAppVersionAndBuild
    {
        static Version Version => typeof(myOrder.App).Assembly.GetName().Version;
        public string GetVersionNumber() => Version.ToString(3);
        public string GetBuildNumber() => Version.Revision.ToString();
    }
}
