// The app's start, and a stand-in for the platform head (the Android/iOS project with its
// renderers), which can't be built here: it installs a plain platform for Xamarin.Forms and shows
// the app's pages as text on the console. Type a button's text to tap it, > and < to move through
// the carousel, q to quit.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ReadMyFace.Host
{
    public static class Program
    {
        static bool installed;

        public static void Main()
        {
            Install();
            var host = new TextHost(new App());
            host.Show();
            string line;
            while ((line = Console.ReadLine()) != null && host.Handle(line))
            {
            }
        }

        /// <summary>
        /// Gives Xamarin.Forms the platform it wants before the first Application is made.
        /// </summary>
        public static void Install()
        {
            if (installed)
                return;
            installed = true;
            Device.PlatformServices = new TextPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, TextSystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Program), Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine("!! " + alert.Title + ": " + alert.Message + " [" + alert.Cancel + "]");
                alert.SetResult(false);
            });
        }
    }

    /// <summary>
    /// Shows the app's main page as text and turns typed lines into taps.
    /// </summary>
    public class TextHost
    {
        readonly MultiPage<ContentPage> carousel;
        readonly List<Label> changedLabels = new List<Label>();
        readonly Timer frame;

        public TextHost(Application app)
        {
            carousel = (MultiPage<ContentPage>)app.MainPage;
            // A label's changes are printed together once they settle, as a screen shows them at
            // its next frame, so a label made visible and then given its text shows only the text.
            frame = new Timer(state => PrintChangedLabels());
            foreach (var page in carousel.Children)
            {
                page.IsPlatformEnabled = true;
                foreach (var element in page.Descendants())
                {
                    if (element is Label label)
                        label.PropertyChanged += OnLabelChanged;
                    else if (element is ActivityIndicator indicator)
                        indicator.PropertyChanged += OnIndicatorChanged;
                }
            }
        }

        public void Show()
        {
            var page = carousel.CurrentPage;
            Console.WriteLine("== " + page.Title + " (page " + (carousel.Children.IndexOf(page) + 1) + " of " + carousel.Children.Count + ") ==");
            foreach (var element in page.Descendants())
            {
                if (element is View view)
                    Print(view);
            }
        }

        /// <summary>
        /// Prints a view as the screen shows it: a visible button as [text], a visible label that
        /// holds text as that text, a line while a visible spinner runs; nothing for the rest.
        /// </summary>
        static void Print(View view)
        {
            if (!view.IsVisible)
                return;
            if (view is Button button)
                Console.WriteLine("[" + button.Text + "]");
            else if (view is Label label && !string.IsNullOrEmpty(label.Text))
                Console.WriteLine(label.Text);
            else if (view is ActivityIndicator indicator && indicator.IsRunning)
                Console.WriteLine("(working...)");
        }

        /// <summary>
        /// Acts on one typed line; false once the user quits.
        /// </summary>
        public bool Handle(string line)
        {
            line = line.Trim();
            if (line == "q")
                return false;
            if (line == ">" || line == "<")
            {
                var index = carousel.Children.IndexOf(carousel.CurrentPage) + (line == ">" ? 1 : -1);
                if (index >= 0 && index < carousel.Children.Count)
                    carousel.CurrentPage = carousel.Children[index];
                Show();
                return true;
            }
            foreach (var element in carousel.CurrentPage.Descendants())
            {
                if (element is Button button && button.IsVisible && button.Text == line)
                {
                    ((IButtonController)button).SendClicked();
                    return true;
                }
            }
            Console.WriteLine("Type a button's text, > or < to change page, or q to quit.");
            return true;
        }

        void OnLabelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != Label.TextProperty.PropertyName && e.PropertyName != VisualElement.IsVisibleProperty.PropertyName)
                return;
            lock (changedLabels)
            {
                if (!changedLabels.Contains((Label)sender))
                    changedLabels.Add((Label)sender);
                frame.Change(50, Timeout.Infinite);
            }
        }

        void PrintChangedLabels()
        {
            lock (changedLabels)
            {
                foreach (var label in changedLabels)
                    Print(label);
                changedLabels.Clear();
            }
        }

        void OnIndicatorChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ActivityIndicator.IsRunningProperty.PropertyName)
                Print((ActivityIndicator)sender);
        }
    }

    class TextSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// The calls that run on any thread at once, as there is no UI thread here; what the app never
    /// reaches throws.
    /// </summary>
    class TextPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public string RuntimePlatform => "Console";

        public void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            return 14;
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest();
        }

        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("Opening " + uri);
        }

        public Ticker CreateTicker() => throw new NotSupportedException();

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Color GetNamedColor(string name) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();
    }
}
