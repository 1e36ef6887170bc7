// Phone stand-in: does the phone platform's part for the Xamarin.Forms app (platform services, main thread,
// pages shown, alerts and questions answered by the person) and takes the person's commands (Commands.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Essentials = Xamarin.Essentials;

namespace PhoneStandIn
{
    /// <summary>What the phone is: the platform the app sees, its data folder, Constants to set before the app starts.</summary>
    public class PhoneOptions
    {
        public string Platform = "Android";
        public string DataDirectory;
        public Dictionary<string, string> Settings = new Dictionary<string, string>();
        /// <summary>Azurite's blob endpoint (http://127.0.0.1:10000): the app's blob storage settings point at it.</summary>
        public string Azurite;
        /// <summary>How long a command may keep the app busy before the screen is shown anyway.</summary>
        public double SettleSeconds = 30;
    }

    /// <summary>The app threw an exception it did not catch: the phone closed it.</summary>
    public class PhoneCrashException : Exception
    {
        public PhoneCrashException(Exception inner) : base("The app crashed: " + inner.Message, inner) { }
    }

    /// <summary>The person's command can't be done on this screen (no such element, nothing to answer...).</summary>
    public class PhoneInputException : Exception
    {
        public PhoneInputException(string message) : base(message) { }
    }

    public partial class Phone : IDisposable
    {
        // The other stand-ins the platform reaches:
        /// <summary>The Rg popup stack, bottom first.</summary>
        static IReadOnlyList<Page> Popups() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack;
        /// <summary>Pops the top Rg popup.</summary>
        static Task PopPopup() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        /// <summary>Delivers a push with its data through Plugin.FirebasePushNotification's stand-in.</summary>
        static void Push(IDictionary<string, object> data) => Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.RaiseNotification(data);
        /// <summary>Once the app has started, the phone's push service hands out its token.</summary>
        static void Launched() => Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.RaiseTokenRefresh("push-" + Guid.NewGuid().ToString("N"));
        /// <summary>A line shown above the page while set (Acr.UserDialogs' loading text).</summary>
        static string Loading() => Acr.UserDialogs.UserDialogs.Instance.LoadingText;

        class Question
        {
            public string Kind, Text;
            public string[] Buttons;
            public Action<string> Answer;
        }

        readonly PhoneOptions options;
        readonly MainLoop loop = new MainLoop();
        readonly List<Question> questions = new List<Question>();
        readonly List<string> told = new List<string>();
        List<Page> shown = new List<Page>();
        Exception crash;
        bool ended;

        /// <summary>The running app.</summary>
        public Application App { get; private set; }
        /// <summary>What the platform told the person so far (browser opened, app closed...).</summary>
        public IReadOnlyList<string> Told { get { lock (told) return told.ToList(); } }
        /// <summary>Prints what the platform tells as it happens (the console does).</summary>
        public Action<string> Echo = s => { };
        public bool Ended => ended || crash != null;

        Phone(PhoneOptions options) => this.options = options;

        /// <summary>Starts the phone and launches the app the way the platform does; returns once it settled.</summary>
        public static Phone Start(Func<Application> createApp, PhoneOptions options = null, Action<string> echo = null)
        {
            var phone = new Phone(options ?? new PhoneOptions());
            if (echo != null) phone.Echo = echo;
            phone.Launch(createApp);
            return phone;
        }

        void Launch(Func<Application> createApp)
        {
            Essentials.Platform.Kind = options.Platform.Equals("iOS", StringComparison.OrdinalIgnoreCase)
                ? Essentials.DevicePlatform.iOS : Essentials.DevicePlatform.Android;
            if (!string.IsNullOrEmpty(options.DataDirectory))
                Essentials.Platform.DataDirectory = Path.GetFullPath(options.DataDirectory);
            // the app's LocalApplicationData (downloaded avatars) is a folder in the data folder, not one every phone shares
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Essentials.Platform.DataDirectory, "local")).FullName);
            Essentials.Platform.Ask = Ask;
            Essentials.Platform.Tell = Tell;
            if (!string.IsNullOrEmpty(options.Azurite)) UseAzurite(options.Azurite, options.Settings);
            SetConstants(options.Settings);
            // a phone starts with no popups left on screen by an earlier run in this process
            while (Popups().Count > 0) PopPopup();

            var services = new Services(this);
            Device.PlatformServices = services;
            Device.Info = new Info();
            Ticker.SetDefault(null); // made again from these services
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
            DependencyService.RegisterSingleton<IDeserializer>(services);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
                AddQuestion("alert", Join(a.Title, a.Message), new[] { a.Accept, a.Cancel }, s => a.SetResult(a.Accept != null && Same(s, a.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
                AddQuestion("sheet", a.Title, a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).ToArray(), a.SetResult));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) =>
                AddQuestion("prompt", Join(a.Title, a.Message) + (a.Placeholder != null ? " (" + a.Placeholder + ")" : ""), null, a.SetResult));

            loop.Thread = new Thread(Serve) { IsBackground = true, Name = "phone main thread" };
            loop.Thread.Start();
            OnMain(() =>
            {
                App = createApp();
                Application.Current = App;
                App.SendStart();
                Launched();
                return 0;
            });
        }

        readonly System.Collections.Concurrent.BlockingCollection<Action> jobs = new System.Collections.Concurrent.BlockingCollection<Action>();

        void Serve()
        {
            SynchronizationContext.SetSynchronizationContext(loop);
            foreach (var job in jobs.GetConsumingEnumerable())
                job();
        }

        /// <summary>Runs <paramref name="work"/> on the main thread and lets the app settle; returns its result.
        /// Throws PhoneCrashException when the app crashed.</summary>
        public T OnMain<T>(Func<T> work)
        {
            T result = default;
            Job(() => result = work(), 0, () => 0);
            return result;
        }

        /// <summary>One turn of the phone on its main thread: the work, at least <paramref name="waitSeconds"/> of the
        /// loop and then until the app settles, then <paramref name="then"/> (e.g. the screen).</summary>
        T Job<T>(Action work, double waitSeconds, Func<T> then)
        {
            if (crash != null) throw new PhoneCrashException(crash);
            if (ended) throw new InvalidOperationException("The phone is off.");
            T result = default;
            Exception input = null;
            var done = new ManualResetEventSlim();
            jobs.Add(() =>
            {
                try
                {
                    try { work(); }
                    catch (PhoneInputException e) { input = e; }
                    if (!loop.Settle(TimeSpan.FromSeconds(waitSeconds), TimeSpan.FromSeconds(options.SettleSeconds), () => Asking, Present))
                        Tell("[phone] the app is still busy after " + options.SettleSeconds + " s");
                    result = then();
                }
                catch (Exception e) { crash = e is AppException || e is TargetInvocationException ? e.InnerException : e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (crash != null) throw new PhoneCrashException(crash);
            if (input != null) throw input;
            return result;
        }

        /// <summary>Turns the phone off: the app goes to sleep (saving its Properties) and the main thread ends.</summary>
        public void Dispose()
        {
            if (ended) return;
            if (crash == null)
                OnMain(() => { App?.SendSleep(); return 0; });
            ended = true;
            jobs.CompleteAdding();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
        }

        void Tell(string text)
        {
            lock (told) told.Add(text);
            Echo(text);
        }

        // ---- Questions: alerts, action sheets, prompts and the stand-ins' Platform.Ask, answered by the person.

        bool Asking { get { lock (questions) return questions.Count > 0; } }

        void AddQuestion(string kind, string text, string[] buttons, Action<string> answer)
        {
            lock (questions)
                questions.Add(new Question { Kind = kind, Text = text, Buttons = buttons?.Where(b => b != null).ToArray(), Answer = answer });
            loop.Wake();
        }

        Task<string> Ask(string prompt)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            AddQuestion("ask", prompt, null, s => answer.TrySetResult(s));
            return answer.Task;
        }

        /// <summary>Answers the first open question (kind null: any; "photo"/"scan": a Platform.Ask of that word).</summary>
        void Answer(string text, string word = null)
        {
            Question q;
            lock (questions)
                q = questions.FirstOrDefault(x => word == null || x.Kind == "ask" && x.Text.StartsWith(word, StringComparison.OrdinalIgnoreCase));
            if (q == null)
                throw new PhoneInputException(word == null ? "nothing to answer" : "the app is not asking for a " + word);
            if (q.Buttons != null && q.Buttons.Length == 1)
                text = q.Buttons[0];
            else if (q.Buttons != null && q.Buttons.Length > 1)
            {
                var button = q.Buttons.FirstOrDefault(b => Same(b, text))
                    ?? throw new PhoneInputException("answer one of: " + string.Join(", ", q.Buttons));
                text = button;
            }
            lock (questions) questions.Remove(q);
            q.Answer(text);
        }

        IEnumerable<string> QuestionLines()
        {
            lock (questions)
                return questions.Select(q => "? " + q.Kind + ": " + q.Text
                    + (q.Buttons != null ? "  " + string.Concat(q.Buttons.Select(b => "[" + b + "]")) : "")).ToList();
        }

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        static string Join(string title, string message) =>
            string.Join(" - ", new[] { title, message }.Where(s => !string.IsNullOrWhiteSpace(s)));

        // ---- Pages shown: every page the platform has a renderer for is platform-enabled (so alerts go out);
        // the pages on screen get Appearing, those that leave it Disappearing.

        void Present()
        {
            if (App == null) return;
            for (int round = 0; round < 10; round++)
            {
                foreach (var page in AllPages())
                    if (!page.IsPlatformEnabled)
                        page.IsPlatformEnabled = true;
                var now = new List<Page>();
                Chain(Root(), now);
                foreach (var popup in Popups())
                    Chain(popup, now);
                if (now.SequenceEqual(shown))
                {
                    foreach (var page in shown)
                        LoadWebViews(page);
                    return;
                }
                var before = shown;
                shown = now;
                foreach (var page in Enumerable.Reverse(before).Except(now))
                    page.SendDisappearing();
                foreach (var page in now.Except(before))
                    page.SendAppearing();
            }
        }

        readonly System.Runtime.CompilerServices.ConditionalWeakTable<WebView, WebViewSource> loaded = new System.Runtime.CompilerServices.ConditionalWeakTable<WebView, WebViewSource>();

        /// <summary>A web view on screen loads each address it is given, as a phone's browser does, and says when it has (Navigated).</summary>
        void LoadWebViews(Element element)
        {
            if (element is WebView web && web.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url)
                && (!loaded.TryGetValue(web, out var last) || last != source))
            {
                loaded.AddOrUpdate(web, source);
                Load(web, source);
            }
            foreach (var child in element.LogicalChildren)
                LoadWebViews(child);
        }

        async void Load(WebView web, UrlWebViewSource source)
        {
            var result = WebNavigationResult.Success;
            try
            {
                using var http = new HttpClient();
                (await http.GetAsync(source.Url)).EnsureSuccessStatusCode();
            }
            catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is TaskCanceledException)
            {
                result = WebNavigationResult.Failure;
                Tell("[web] " + source.Url + " did not load: " + e.Message);
            }
            ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, source.Url, result));
        }

        /// <summary>The page the person sees under any popups: the top modal, else the main page.</summary>
        Page Root() => App.NavigationProxy.ModalStack.LastOrDefault() ?? App.MainPage;

        /// <summary>The pages on screen from a root down: a flyout's menu (when open) and detail, a navigation page's current page.</summary>
        static void Chain(Page page, List<Page> pages)
        {
            if (page == null) return;
            pages.Add(page);
            if (page is FlyoutPage flyout)
            {
                if (flyout.IsPresented) Chain(flyout.Flyout, pages);
                Chain(flyout.Detail, pages);
            }
            else if (page is IPageContainer<Page> container)
                Chain(container.CurrentPage, pages);
        }

        IEnumerable<Page> AllPages()
        {
            var roots = new List<Page> { App.MainPage };
            roots.AddRange(App.NavigationProxy.ModalStack);
            roots.AddRange(Popups());
            var stack = new Stack<Page>(roots.Where(p => p != null));
            while (stack.Count > 0)
            {
                var page = stack.Pop();
                yield return page;
                foreach (var child in page.LogicalChildren.OfType<Page>())
                    stack.Push(child);
            }
        }

        /// <summary>The page the person is looking at and what it is (popup, modal, menu).</summary>
        Page Top(out string layer)
        {
            var popup = Popups().LastOrDefault();
            if (popup != null) { layer = "popup"; return popup; }
            layer = App.NavigationProxy.ModalStack.Count > 0 ? "modal" : null;
            var page = Root();
            while (true)
            {
                if (page is FlyoutPage flyout)
                {
                    if (flyout.IsPresented) { layer = "menu"; page = flyout.Flyout; }
                    else page = flyout.Detail;
                }
                else if (page is IPageContainer<Page> container && container.CurrentPage != null)
                    page = container.CurrentPage;
                else
                    return page;
            }
        }

        // ---- Settings: Constants fields by name, set before the app is created (the app reads them at use time).

        static void SetConstants(Dictionary<string, string> settings)
        {
            if (settings.Count == 0) return;
            var type = Type.GetType("bridaNia.Constants, bridaNia")
                ?? throw new PhoneInputException("bridaNia.Constants is not loaded, can't set " + string.Join(", ", settings.Keys));
            foreach (var setting in settings)
            {
                var field = type.GetField(setting.Key, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (field == null || field.IsLiteral || field.IsInitOnly)
                    throw new PhoneInputException("Constants has no settable field " + setting.Key);
                field.SetValue(null, Convert.ChangeType(setting.Value, field.FieldType, CultureInfo.InvariantCulture));
            }
        }

        // ---- Xamarin.Forms' platform services.

        class Info : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 2340);
            public override Size ScaledScreenSize => new Size(360, 780);
            public override double ScalingFactor => 3;
        }

        /// <summary>Animations finish at once, as on a phone with animations turned off.</summary>
        class StillTicker : Ticker
        {
            readonly MainLoop loop;
            bool running;
            public StillTicker(MainLoop loop) => this.loop = loop;
            public override bool SystemEnabled => false;
            protected override void EnableTimer()
            {
                running = true;
                loop.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (running) SendSignals(); return running; }, fired: true);
            }
            protected override void DisableTimer() => running = false;
        }

        class Services : IPlatformServices, ISystemResourcesProvider, IDeserializer
        {
            readonly Phone phone;
            public Services(Phone phone) => this.phone = phone;

            public bool IsInvokeRequired => !phone.loop.OnThread;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Essentials.Platform.Kind == Essentials.DevicePlatform.iOS ? Device.iOS : Device.Android;
            public void BeginInvokeOnMainThread(Action action) => phone.loop.Enqueue(action);
            public void StartTimer(TimeSpan interval, Func<bool> callback) => phone.loop.StartTimer(interval, callback);
            public Ticker CreateTicker() => new StillTicker(phone.loop);
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) =>
                string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, NamedSize.Title => 24,
                NamedSize.Header => 14, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 16
            };
            public Color GetNamedColor(string name) => Color.Default;
            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using var http = new HttpClient();
                return new MemoryStream(await http.GetByteArrayAsync(uri, cancellationToken));
            }
            public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
            public void OpenUriAction(Uri uri) => phone.Tell("[open] " + uri);
            public void QuitApplication()
            {
                phone.Tell("[phone] the app quit");
                phone.ended = true;
            }
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

            public IResourceDictionary GetSystemResources() => new ResourceDictionary();

            /// <summary>The app's isolated storage (Xamarin.Forms keeps its image cache there): a folder in the phone's data folder.</summary>
            class Store : IIsolatedStorageFile
            {
                static string Full(string path) => Path.Combine(Essentials.Platform.DataDirectory ?? Path.GetTempPath(), "isolated", path);
                public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
                public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
                public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
                public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
                public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
                public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                    Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }

            // Application.Properties, kept in the data folder as a phone keeps them.
            static string PropertiesFile => Path.Combine(Directory.CreateDirectory(Essentials.Platform.DataDirectory).FullName, "properties.json");
            public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(
                File.Exists(PropertiesFile) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(PropertiesFile)) : null);
            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                File.WriteAllText(PropertiesFile, JsonConvert.SerializeObject(properties));
                return Task.CompletedTask;
            }
        }
    }
}
