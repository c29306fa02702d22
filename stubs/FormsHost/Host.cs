// FormsHost: a plain stand-in for the phone and for Xamarin.Forms' platform, doing the part that
// the Android head (LorsaNo.Droid) does on a phone, which can't be built here. It is no renderer:
// it gives Xamarin.Forms its platform services, runs all page code on one main thread, creates the
// real App, answers alerts, and shows the current page as text. Commands: `n` taps button n or
// flips checkbox n, `n text` types into entry n or sets stepper n, `back` goes back one page.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorsaNo;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public class Host : SynchronizationContext, IPlatformServices, ISystemResourcesProvider, IDisposable
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly AutoResetEvent idle = new AutoResetEvent(false);
        readonly StringBuilder output = new StringBuilder();
        readonly List<View> inputs = new List<View>();
        readonly Thread main;
        int operations;
        bool busy;
        Exception crash;
        NavigationPage navigation;

        public Host()
        {
            // A phone always has the app's data folder; here it may still have to be made.
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            main = new Thread(Loop) { IsBackground = true, Name = "main" };
            main.Start();
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, Alert);
        }

        /// <summary>Creates the real App and returns its first page as text.</summary>
        public string Start() => Run(() =>
        {
            navigation = (NavigationPage)new App().MainPage;
            // A shown page is marked as a renderer marks it; until then it keeps its alerts back.
            navigation.CurrentPage.IsPlatformEnabled = true;
            navigation.Pushed += (sender, e) => e.Page.IsPlatformEnabled = true;
        });

        /// <summary>Runs one command and returns what it printed, ending with the current page.</summary>
        public string Do(string command) => Run(() =>
        {
            var words = command.Trim().Split(' ', 2);
            if (words[0] == "back")
            {
                navigation.PopAsync();
                return;
            }
            if (!int.TryParse(words[0], out int n) || n < 1 || n > inputs.Count)
            {
                output.AppendLine("? " + command);
                return;
            }
            string text = words.Length > 1 ? words[1] : string.Empty;
            switch (inputs[n - 1])
            {
                case Button button: ((IButtonController)button).SendClicked(); break;
                case CheckBox box: box.IsChecked = !box.IsChecked; break;
                case Entry entry: entry.Text = text; break;
                case Stepper stepper: stepper.Value = double.Parse(text, CultureInfo.InvariantCulture); break;
            }
        });

        /// <summary>
        /// Runs the work on the main thread and waits until all it started has finished: queued
        /// work and async void handlers, whose awaited calls included.
        /// </summary>
        string Run(Action work)
        {
            queue.Add(() => { busy = true; work(); });
            idle.WaitOne();
            if (crash != null)
            {
                var e = crash;
                crash = null;
                ExceptionDispatchInfo.Capture(e).Throw();
            }
            var text = output.ToString();
            output.Clear();
            return text;
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    crash = e;
                }
                if (busy && (crash != null || (queue.Count == 0 && Volatile.Read(ref operations) == 0)))
                {
                    busy = false;
                    if (crash == null)
                        Print();
                    idle.Set();
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            queue.Add(() => { });
        }

        void Alert(Page page, AlertArguments alert)
        {
            output.AppendLine($"ALERT {alert.Title}: {alert.Message}");
            // The first button: accept where there is one, else cancel.
            alert.SetResult(alert.Accept != null);
        }

        void Print()
        {
            var page = navigation.CurrentPage;
            inputs.Clear();
            output.AppendLine("== " + page.Title);
            PrintViews(page);
        }

        void PrintViews(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                switch (child)
                {
                    case Label label: output.AppendLine(label.Text); break;
                    case Image image: output.AppendLine("Image " + ResourceName(((StreamImageSource)image.Source).Stream.Target)); break;
                    case Entry entry: Input(entry, $"Entry ({entry.Placeholder}): {entry.Text}"); break;
                    case Button button: Input(button, "Button: " + button.Text); break;
                    case CheckBox box: Input(box, "CheckBox: " + (box.IsChecked ? "on" : "off")); break;
                    case Stepper stepper: Input(stepper, "Stepper: " + stepper.Value.ToString(CultureInfo.InvariantCulture)); break;
                }
                PrintViews(child);
            }
        }

        void Input(View view, string text)
        {
            inputs.Add(view);
            output.AppendLine($"[{inputs.Count}] {text}");
        }

        /// <summary>The resource name that ImageSource.FromResource keeps in its delegates.</summary>
        static string ResourceName(object target)
        {
            foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(target);
                if (value is string name)
                    return name;
                if (value is Delegate inner && inner.Target != null && ResourceName(inner.Target) is string found)
                    return found;
            }
            return null;
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            queue.CompleteAdding();
        }

        // Xamarin.Forms' platform services, as the Android head gives them.
        public bool IsInvokeRequired => Thread.CurrentThread != main;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public void BeginInvokeOnMainThread(Action action) => queue.Add(action);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }
}
