/*
 * Stand-in for the phone platform that Xamarin.Forms runs on (no renderer package is served
 * here): the UI thread as a queue of work, the platform services that Xamarin.Forms asks for
 * (main thread, timers, sizes, opening a URI, quitting), the device facts and system resources.
 * Nothing is drawn; Screen.cs shows the pages as text.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MobileTime_vNext.StandIn
{
    /// <summary>The phone's UI thread: everything posted to it runs, in order, on the thread that pumps it.</summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public Thread Thread { get; private set; }
        public Action<Exception> OnError = e => Console.WriteLine("App error: " + e);

        public void Attach()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }

        public void Invoke(Action action) => queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            queue.Add(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        /// <summary>Runs one piece of work, waiting up to timeoutMs for it; false when none came.</summary>
        public bool RunOne(int timeoutMs)
        {
            if (!queue.TryTake(out var action, timeoutMs))
                return false;
            try { action(); }
            catch (Exception e) { OnError(e); }
            return true;
        }

        /// <summary>
        /// Runs work until none has come for quietMs, nothing the app waits for is under way and no
        /// background work of the app's waits in the thread pool to start.
        /// </summary>
        public void RunUntilQuiet(int quietMs = 100)
        {
            while (RunOne(quietMs) || Pending.Any || ThreadPool.PendingWorkItemCount > 0) { }
        }
    }

    /// <summary>
    /// Work under way off the UI thread that the app will come back with: its HTTP requests (from the
    /// events HttpClient reports) and pictures the screen loads.
    /// </summary>
    public class Pending : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int count;
        static long lastEnd;
        static Pending() => DiagnosticListener.AllListeners.Subscribe(new Pending());

        public static void Watch() { }
        public static void Begin() => Interlocked.Increment(ref count);

        public static void End()
        {
            Interlocked.Exchange(ref lastEnd, Environment.TickCount64);
            Interlocked.Decrement(ref count);
        }

        /// <summary>True while work is under way, or ended so lately that the app may not have come back with it yet.</summary>
        public static bool Any => count > 0 || Environment.TickCount64 - Interlocked.Read(ref lastEnd) < 300;

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Begin();
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") End();
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    public class HostPlatformServices : IPlatformServices
    {
        readonly MainLoop loop;
        public HostPlatformServices(MainLoop loop) { this.loop = loop; }

        /// <summary>Each URI the app opened (tel:, sms:, mailto: ...), for the screen to show.</summary>
        public List<Uri> OpenedUris { get; } = new List<Uri>();

        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Invoke(action);
        public Ticker CreateTicker() => new HostTicker(loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 20, _ => 14 };
        public Color GetNamedColor(string name) => Color.Default;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The host keeps no isolated storage");
        public void OpenUriAction(Uri uri) => OpenedUris.Add(uri);
        public void QuitApplication() => Environment.Exit(0);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Invoke(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
        }
    }

    class HostTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;
        public HostTicker(MainLoop loop) { this.loop = loop; }
        protected override void EnableTimer() => timer = new Timer(_ => loop.Invoke(() => SendSignals()), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
