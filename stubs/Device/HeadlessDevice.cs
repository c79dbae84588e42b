// Headless stand-in for the phone that hosts the app: starts myOrder's App on its own main loop,
// answers its alerts, and takes the commands a person would give (type, tap, pick, ...), printing
// the screen as text after each one. Tests drive this class; Program.cs feeds it standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CarouselView.FormsPlugin.Abstractions;
using myOrder.DependencyServices;
using myOrder.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    public sealed partial class HeadlessDevice : IDisposable
    {
        readonly MainLoop loop = new MainLoop();
        readonly ConcurrentQueue<string> answers = new ConcurrentQueue<string>();
        readonly StringBuilder output = new StringBuilder();
        ActivityListener http;

        public List<string> Alerts { get; } = new List<string>();
        public TimeSpan IdleLimit { get; set; } = TimeSpan.FromSeconds(20);
        public Application App { get; private set; }

        /// <summary>Points the app's settings at the servers, creates and starts App; returns the first screen.</summary>
        public string Start(string server = "127.0.0.1:49300", string cash = null, string dataDir = null)
        {
            dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "myOrder-device");
            Directory.CreateDirectory(dataDir);
            // HTTP requests in flight count as unfinished work, even from a Task nobody awaits.
            http = new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> o) => ActivitySamplingResult.AllData,
                ActivityStarted = a => loop.OperationStarted(),
                ActivityStopped = a => loop.OperationCompleted(),
            };
            ActivitySource.AddActivityListener(http);
            loop.Error = e => Say("ERROR " + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message);
            Step(() =>
            {
                Device.PlatformServices = new PlatformServices(loop);
                Device.Info = new DeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Ticker.SetDefault(null); // a device started before in this process leaves its own
                while (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.Register<IAppVersionAndBuild, AppVersionAndBuild>();
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => OnAlert(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => OnActionSheet(a));
                myOrder.App.DbPath = Path.Combine(dataDir, "myOrder.db3");
                WriteServers(server, cash ?? server);
            });
            loop.AfterWork = EnablePages;
            return Step(() => { App = new myOrder.App(); App.SendStart(); });
        }

        async void WriteServers(string server, string cash)
        {
            var repository = myOrder.App.DatabaseSetUp;
            var setup = await repository.GetItemSetupAppAsync(1) ?? new SetupApp();
            setup.IntranetOrder = server;
            setup.IntranetCash = cash;
            await repository.SaveItemAsync(setup);
        }

        /// <summary>Runs one command line; returns what it printed: notes, alerts, then the screen.</summary>
        public string Run(string line)
        {
            line = (line ?? "").Trim();
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant(), arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "quit": return "";
                case "answer": answers.Enqueue(arg); return Step(null);
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg, CultureInfo.InvariantCulture)));
                    return Step(null);
                default: return Step(() => Say(Command(verb, arg)));
            }
        }

        /// <summary>Queues work on the loop, waits for idle and prints the screen.</summary>
        string Step(Action work)
        {
            if (work != null) loop.Enqueue(work);
            if (!loop.WaitIdle(IdleLimit)) Say($"BUSY: the app was still working after {IdleLimit.TotalSeconds:0} s");
            string screen = loop.Invoke(() => App == null ? "" : Print());
            lock (output) { var text = output.ToString() + screen; output.Clear(); return text; }
        }

        void Say(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            lock (output) output.AppendLine(text);
        }

        void OnAlert(AlertArguments a)
        {
            string line = $"ALERT {a.Title}: {a.Message} [{(a.Accept == null ? "" : a.Accept + "/")}{a.Cancel}]";
            lock (output) Alerts.Add(line);
            Say(line);
            bool result = a.Accept != null && answers.TryDequeue(out var choice) && Same(choice, a.Accept);
            loop.Enqueue(() => a.SetResult(result));
        }

        void OnActionSheet(ActionSheetArguments a)
        {
            var choices = a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(c => c != null).ToList();
            string line = $"ACTIONSHEET {a.Title}: [{string.Join("/", choices)}]";
            lock (output) Alerts.Add(line);
            Say(line);
            string result = a.Cancel;
            if (answers.TryDequeue(out var choice)) result = choices.FirstOrDefault(c => Same(c, choice)) ?? a.Cancel;
            loop.Enqueue(() => a.SetResult(result));
        }

        /// <summary>What a platform does for every page it shows: mark it platform-enabled, which also
        /// lets its DisplayAlert/DisplayActionSheet through.</summary>
        void EnablePages()
        {
            if (App?.MainPage == null) return;
            var roots = new List<Page> { App.MainPage };
            roots.AddRange(App.MainPage.Navigation.ModalStack);
            roots.AddRange(PopupNavigation.Instance.PopupStack);
            foreach (var root in roots) Enable(root);
        }

        static void Enable(Page page)
        {
            if (!page.IsPlatformEnabled) page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>()) Enable(child);
        }

        /// <summary>The page on screen: top popup, else top modal, else the current page of the main page.</summary>
        Page TopPage(out List<Page> chain)
        {
            chain = new List<Page>();
            var popups = PopupNavigation.Instance.PopupStack;
            var modals = App.MainPage?.Navigation.ModalStack;
            Page page = popups.Count > 0 ? popups[popups.Count - 1] : modals?.Count > 0 ? modals[modals.Count - 1] : App.MainPage;
            while (page != null)
            {
                chain.Add(page);
                Page inner = page is NavigationPage n ? n.CurrentPage : page is TabbedPage t ? t.CurrentPage
                    : page is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : null;
                if (inner == null) return page;
                page = inner;
            }
            return null;
        }

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            http?.Dispose();
            loop.Stop();
        }
    }
}
