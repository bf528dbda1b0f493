/*
 * Test helper: a fresh server stand-in on a free loopback port, saved credentials in a folder of
 * the test's own, and the phone stand-in running the real App against them.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MobileTime_vNext.StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MobileTime_vNext.Tests
{
    public sealed class AppRun : IDisposable
    {
        public WebApplication Server { get; }
        public ServerState State { get; }
        public Phone Phone { get; private set; }
        public string Shown { get; private set; }
        readonly PhoneSettings settings;
        readonly SynchronizationContext testContext = SynchronizationContext.Current;

        public AppRun(string permission = "Granted", string photo = "receipt.png")
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("mobiletime").FullName);
            Server = ServerStandIn.Start("http://127.0.0.1:0");
            State = Server.Services.GetRequiredService<ServerState>();
            settings = new PhoneSettings { ServerUrl = ServerStandIn.Url(Server), LocationPermission = permission, PhotoFile = photo == null ? null : Path.Combine(AppContext.BaseDirectory, photo) };
            Start();
        }

        /// <summary>Starts the app anew on this phone, as a user does after closing it.</summary>
        public string Start()
        {
            Phone?.Dispose();
            Phone = new Phone(settings);
            Phone.Loop.RunUntilQuiet();
            return Shown = Phone.Screen.Render();
        }

        public string SignIn(string user = "jdoe", string password = "Passw0rd!")
        {
            Do("login " + user + " " + password);
            return WaitFor("Punched in since", "Currently not punched in");
        }

        public string Do(string command) => Shown = Phone.Do(command);

        /// <summary>Waits until the screen shows one of the texts.</summary>
        public string WaitFor(params string[] texts)
        {
            Until(() => texts.Any(t => (Shown = Phone.Screen.Render()).Contains(t)));
            return Shown;
        }

        /// <summary>Runs the app until the server state (read under its lock) or the app meets done, for up to 15 s.</summary>
        public bool Until(Func<bool> done, int seconds = 15)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            bool met;
            while (!(met = Locked(done)) && DateTime.Now < until)
                Phone.Loop.RunOne(100);
            return met;
        }

        public T Locked<T>(Func<T> read)
        {
            lock (State) return read();
        }

        /// <summary>The number of the element on the screen's first line that holds text.</summary>
        public int N(string text) => Number(Lines().First(l => l.Contains(text) && Regex.IsMatch(l, @"\[\d+\]")));

        /// <summary>The number of the first element below the label that holds text.</summary>
        public int NAfter(string label) => Number(Lines().SkipWhile(l => !l.Contains(label)).Skip(1).First(l => Regex.IsMatch(l, @"^\s*\[\d+\]")));

        /// <summary>The number of the element just above the label that holds text (a button beside its label).</summary>
        public int NBefore(string label) => Number(Lines().TakeWhile(l => !l.Contains(label)).Last(l => Regex.IsMatch(l, @"^\s*\[\d+\]")));

        string[] Lines() => Shown.Split('\n');

        static int Number(string line) => int.Parse(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value);

        public string Tap(string text) => Do("tap " + N(text));

        /// <summary>Whether the model, made just before, raises its first change of the property on the phone's UI thread.</summary>
        public bool RaisedOnUiThread(System.ComponentModel.INotifyPropertyChanged model, string property)
        {
            bool? onUi = null;
            model.PropertyChanged += (sender, e) => { if (e.PropertyName == property) onUi ??= Thread.CurrentThread == Phone.Loop.Thread; };
            Until(() => onUi != null);
            return onUi == true;
        }

        public void Dispose()
        {
            Phone.Dispose();
            SynchronizationContext.SetSynchronizationContext(testContext);
            Task.Run(() => Server.StopAsync()).Wait();
        }
    }
}
