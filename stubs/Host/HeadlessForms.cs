// Stands in for the Xamarin.Forms Android platform (Forms.Init and the renderers): Forms runs headless.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Caltevia.Manager.Mobile.Host
{
    /// <summary>
    /// Stands in for Xamarin.Forms' Android platform: runs Forms without renderers on a MainLoop,
    /// keeps Application.Properties in a file, marks shown pages platform-enabled and sends them
    /// Appearing/Disappearing, and answers alerts, action sheets, prompts and focused pickers from
    /// a queue.
    /// </summary>
    public class HeadlessForms : IPlatformServices
    {
        public MainLoop Loop { get; }
        public TextWriter Output { get; }
        public string DataFolder { get; }

        /// <summary>Answers for the next alerts, action sheets, prompts and pickers, in order.</summary>
        public ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();

        /// <summary>The page on top after the last change.</summary>
        public Page TopPage { get; private set; }

        public event Action<Page> TopPageChanged;

        /// <summary>The app whose pages this head follows and whose alerts it answers.</summary>
        public Application FollowedApp { get; set; }

        private readonly HashSet<object> followed = new HashSet<object>();

        public HeadlessForms(TextWriter output, string dataFolder)
        {
            Output = output;
            DataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            Loop = new MainLoop();
            Loop.Ran += FollowTopPage;
            Loop.Invoke(() =>
            {
                Device.PlatformServices = this;
                Device.Info = new HeadlessDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(Path.Combine(dataFolder, "properties.xml")));
                // Answered by the head whose app is running, when several were started.
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => { if (Application.Current == FollowedApp) a.SetResult(AnswerAlert(a)); });
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => { if (Application.Current == FollowedApp) a.SetResult(AnswerActionSheet(a)); });
                MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) => { if (Application.Current == FollowedApp) a.SetResult(AnswerPrompt(a)); });
            });
        }

        public void Print(string line)
        {
            lock (Output) Output.WriteLine(line);
        }

        private string NextAnswer() => Answers.TryDequeue(out var answer) ? answer : null;

        private bool AnswerAlert(AlertArguments a)
        {
            var answer = NextAnswer();
            var result = a.Accept != null && answer != null && (answer == a.Accept || answer == "yes");
            Print($"alert: {a.Title} | {a.Message} [{a.Accept}|{a.Cancel}] -> {(result ? a.Accept : a.Cancel)}");
            return result;
        }

        private string AnswerActionSheet(ActionSheetArguments a)
        {
            var buttons = a.Buttons?.ToList() ?? new List<string>();
            var result = NextAnswer() ?? buttons.FirstOrDefault() ?? a.Cancel;
            Print($"actions: {a.Title} [{string.Join("|", buttons)}] -> {result}");
            return result;
        }

        /// <summary>
        /// Pickers on the page and those added to it later open their list when focused.
        /// </summary>
        private void FollowPickers(Element element)
        {
            if (element is Page page && followed.Add(page))
                page.DescendantAdded += (s, e) => FollowPickers(e.Element);
            if ((element is Picker || element is DatePicker) && followed.Add(element))
                ((VisualElement)element).FocusChangeRequested += (s, e) =>
                {
                    e.Result = e.Focus;
                    if (e.Focus)
                        Loop.Post(() => Pick((VisualElement)element));
                };
            foreach (var child in ((IElementController)element).LogicalChildren)
                FollowPickers(child);
        }

        /// <summary>
        /// A focused picker's list (or a date picker's calendar), as the platform's dialog shows it
        /// while the picker has focus: the next answer picks the item of that text (or that date);
        /// none queued, or another, cancels.
        /// </summary>
        private void Pick(VisualElement view)
        {
            var controller = (IVisualElementController)view;
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            var answer = NextAnswer();
            if (view is DatePicker date)
            {
                var picked = DateTime.TryParse(answer, out var day);
                Print($"date picker: {date.Date:d} -> {(picked ? day.ToString("d") : "cancel")}");
                if (picked)
                    date.Date = day;
            }
            else if (view is Picker picker)
            {
                var items = picker.Items.ToList();
                var index = answer == null ? -1 : items.IndexOf(answer);
                Print($"picker: {picker.Title} [{string.Join("|", items)}] -> {(index < 0 ? "cancel" : items[index])}");
                if (index >= 0)
                    picker.SelectedIndex = index;
            }
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        private string AnswerPrompt(PromptArguments a)
        {
            var result = NextAnswer();
            Print($"prompt: {a.Title} | {a.Message} -> {result}");
            return result;
        }

        /// <summary>
        /// After each piece of main-thread work, a new top page is made platform-enabled, told it
        /// appears, and the one it covers told it disappears, as the platform's renderers would.
        /// </summary>
        private void FollowTopPage()
        {
            // Only the app started on this loop: an earlier head in the same process leaves a
            // later one's pages alone.
            var app = Application.Current;
            if (app == null || app != FollowedApp)
                return;
            if (followed.Add(app))
            {
                app.ModalPushed += (s, e) => FollowTopPage();
                app.ModalPopped += (s, e) => FollowTopPage();
                app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) FollowTopPage(); };
            }
            var top = FindTopPage(app?.MainPage, out var chain);
            foreach (var navigationPage in chain.OfType<NavigationPage>().Where(followed.Add))
            {
                navigationPage.Pushed += (s, e) => FollowTopPage();
                navigationPage.Popped += (s, e) => FollowTopPage();
                navigationPage.PoppedToRoot += (s, e) => FollowTopPage();
            }
            if (top == TopPage)
                return;
            foreach (var page in chain)
                page.IsPlatformEnabled = true;
            if (top != null)
                FollowPickers(top);
            var previous = TopPage;
            TopPage = top;
            if (top != null)
                Print($"page: {top.GetType().Name}" + (string.IsNullOrEmpty(top.Title) ? "" : $" \"{top.Title}\""));
            TopPageChanged?.Invoke(top);
            // The events come last: a page may navigate again while it appears. A popup lies over
            // the page beneath it, which neither disappears under it nor appears again after it.
            if (!(top is Rg.Plugins.Popup.Pages.PopupPage))
                previous?.SendDisappearing();
            if (!(previous is Rg.Plugins.Popup.Pages.PopupPage))
                top?.SendAppearing();
        }

        private static Page FindTopPage(Page root, out List<Page> chain)
        {
            chain = new List<Page>();
            var page = root;
            while (page != null)
            {
                chain.Add(page);
                var modal = page.Navigation.ModalStack.LastOrDefault();
                if (modal != null && !chain.Contains(modal)) { page = modal; continue; }
                var inner = (page as IPageContainer<Page>)?.CurrentPage;
                if (inner == null || chain.Contains(inner)) break;
                page = inner;
            }
            return page;
        }

        /// <summary>
        /// Waits until a page of the given type is on top, and returns it.
        /// </summary>
        public T WaitForPage<T>(TimeSpan timeout) where T : Page
        {
            var end = DateTime.UtcNow + timeout;
            while (!(TopPage is T) && DateTime.UtcNow < end)
                Thread.Sleep(50);
            return TopPage as T ?? throw new TimeoutException($"No {typeof(T).Name} on top; the top page is {TopPage?.GetType().Name}.");
        }

        /// <summary>
        /// Waits until the loop has had no work for the given time.
        /// </summary>
        public void WaitUntilIdle(TimeSpan quiet)
        {
            while (!(Loop.IsIdle && DateTime.UtcNow - Loop.LastRun >= quiet))
                Thread.Sleep(50);
        }

        // IPlatformServices

        public bool IsInvokeRequired => !Loop.IsCurrent;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Loop.Post(action);

        public Ticker CreateTicker() => new LoopTicker(Loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Title: return 22;
                case NamedSize.Header: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Print("open: " + uri);

        public async void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            do
                await Task.Delay(interval);
            while (await Loop.InvokeAsync(callback));
        }

        public void QuitApplication() => Print("quit");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        private class LoopTicker : Ticker
        {
            private readonly MainLoop loop;
            private Timer timer;

            public LoopTicker(MainLoop loop) => this.loop = loop;

            protected override void EnableTimer() =>
                timer = new Timer(_ => loop.Post(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        private class HeadlessDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        private class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// Application.Properties in a file, with their types kept as the platform keeps them.
        /// </summary>
        private class PropertiesFile : IDeserializer
        {
            private readonly string path;
            private readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

            public PropertiesFile(string path) => this.path = path;

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(path))
                    return Task.FromResult<IDictionary<string, object>>(null);
                using (var stream = File.OpenRead(path))
                    return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                using (var stream = File.Create(path))
                    serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }
    }
}
