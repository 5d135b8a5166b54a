// Stand-in for the phone: plays the Android head and the Xamarin.Forms platform on a console so
// that NorteVel's App runs here, and nothing more. Commands, one a line: tap NAME, type NAME TEXT,
// scan CODE, back, show.
using NorteVel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    public class Phone
    {
        static readonly HostContext context = new HostContext();
        static readonly object alerts = new object();
        static TextWriter output;
        static string scanned;
        readonly App app;
        List<Page> shown = new List<Page>();

        static Phone()
        {
            Device.PlatformServices = new HostPlatform();
            Device.Info = new HostDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, HostResources>();
            DependencyService.Register<IMessage, HostMessage>();
            DependencyService.Register<IQrCodeScanningService, HostScanner>();
            MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, alert) =>
            {
                output.WriteLine($"alert: {alert.Title}: {alert.Message}");
                // Every alert is answered at once, true whenever it has an accept button, and is
                // only written out; Xamarin.Forms on Android shows a dialog and waits for the
                // user's tap.
                alert.SetResult(alert.Accept != null);
            });
        }

        public Phone(TextWriter writer)
        {
            output = writer;
            App created = null;
            context.Run(() => { created = new App(); created.SendStart(); });
            app = created;
            Settle();
        }

        public void Run(string line)
        {
            var words = line.Trim().Split(' ', 3);
            try
            {
                context.Run(() => Command(words[0], words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : ""));
            }
            catch (Exception e)
            {
                output.WriteLine($"error: {e.Message}");
            }
            Settle();
        }

        void Command(string command, string name, string text)
        {
            switch (command)
            {
                case "tap":
                    var view = Find(name);
                    if (view is Button button) button.SendClicked();
                    else if (view is RadioButton radio) radio.IsChecked = true;
                    else if (view is CheckBox box) box.IsChecked = !box.IsChecked;
                    else throw new ArgumentException($"{name} can't be tapped");
                    break;
                case "type":
                    var entry = Find(name);
                    entry.SetValue(VisualElement.IsFocusedPropertyKey, true);
                    ((InputView)entry).Text = text;
                    entry.SetValue(VisualElement.IsFocusedPropertyKey, false);
                    break;
                case "scan":
                    scanned = name;
                    ((IMenuItemController)Pages().Last().ToolbarItems.First()).Activate();
                    break;
                case "back":
                    app.MainPage.SendBackButtonPressed();
                    break;
                case "show":
                    output.WriteLine("page: " + string.Join(" > ", Pages().Select(page => page.GetType().Name)));
                    foreach (var (viewName, shownView) in Pages().SelectMany(Views))
                        output.WriteLine($"{viewName}: {Text(shownView)}" + (shownView is RadioButton r && r.IsChecked || shownView is CheckBox c && c.IsChecked ? " [checked]" : "")
                            + (shownView.IsEnabled ? "" : " [disabled]") + (shownView.IsVisible ? "" : " [hidden]"));
                    break;
                default:
                    throw new ArgumentException($"unknown command {command}");
            }
        }

        static string Text(View view) => view switch
        {
            Button button => button.Text,
            Label label => label.Text,
            InputView input => input.Text,
            RadioButton radio => radio.Content?.ToString(),
            _ => "",
        };

        // The top page and, under MainPage, the page in its Detail.
        List<Page> Pages()
        {
            var top = ((NavigationPage)app.MainPage).CurrentPage;
            var pages = new List<Page> { top };
            if (top is MasterDetailPage master) pages.Add(((NavigationPage)master.Detail).CurrentPage);
            return pages;
        }

        static IEnumerable<(string, View)> Views(Page page) =>
            page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(field => typeof(View).IsAssignableFrom(field.FieldType))
                .Select(field => (field.Name, (View)field.GetValue(page)));

        View Find(string name) =>
            Pages().SelectMany(Views).FirstOrDefault(view => view.Item1 == name).Item2 ?? throw new ArgumentException($"no view {name}");

        // As the platform's renderers do: every page that comes on screen is enabled and appears.
        void Settle()
        {
            while (true)
            {
                var visible = new List<Page>();
                for (var page = app.MainPage; page != null; page = page is NavigationPage navigation ? navigation.CurrentPage : (page as MasterDetailPage)?.Detail)
                    visible.Add(page);
                var gone = shown.Except(visible).ToList();
                var fresh = visible.FirstOrDefault(page => !shown.Contains(page));
                shown = shown.Intersect(visible).ToList();
                if (fresh == null && gone.Count == 0) return;
                context.Run(() =>
                {
                    gone.ForEach(page => page.SendDisappearing());
                    if (fresh == null) return;
                    shown.Add(fresh);
                    fresh.IsPlatformEnabled = true;
                    fresh.SendAppearing();
                });
            }
        }

        // One thread runs all UI work; a command is over when the app's handlers have finished.
        class HostContext : SynchronizationContext
        {
            readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            int operations;

            public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));
            public override void OperationStarted() => Interlocked.Increment(ref operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref operations);

            public void Run(Action action)
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    action();
                    while (operations > 0 || queue.Count > 0)
                    {
                        if (!queue.TryTake(out var next, TimeSpan.FromSeconds(30))) throw new TimeoutException("the app did not answer");
                        next();
                    }
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }

        class HostPlatform : IPlatformServices
        {
            public bool IsInvokeRequired => SynchronizationContext.Current != context;
            /// <summary>
            /// The theme is always Light here, where Android reports the device's current theme.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => context.Post(_ => action(), null);
            public Assembly[] GetAssemblies() => new[] { typeof(Xamarin.Forms.Xaml.Extensions).Assembly, typeof(App).Assembly };
            /// <summary>
            /// Every named size is 14 here, where Android gives each NamedSize its own size.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// Both hashes return the input unchanged here, where Android returns a hash of it.
            /// </summary>
            public string GetHash(string input) => input;
            public string GetMD5Hash(string input) => input;
            /// <summary>
            /// These members throw NotSupportedException here, where Android provides tickers,
            /// timers, streams, storage, opening links and quitting.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
            /// <summary>
            /// Native size is always an empty request here, where Android measures the native
            /// control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }

        class HostDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Screen sizes and scale are fixed here, where Android reads them from the device.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class HostResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class HostMessage : IMessage
        {
            public void LongAlert(string message) => output.WriteLine("toast: " + message);
            public void ShortAlert(string message) => output.WriteLine("toast: " + message);
        }

        // The camera reads the code that the scan command gives; empty is a cancelled scan.
        class HostScanner : IQrCodeScanningService
        {
            public Task<string> ScanAsync() => Task.FromResult(scanned);
        }
    }
}
