// Stand-in for Silverlight's runtime: System.Windows and the plug-in's services. No layout and no drawing.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public record struct Point(double X, double Y);

    public record struct Size(double Width, double Height);

    public record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class StartupEventArgs : EventArgs
    {
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex)
        {
            ExceptionObject = ex;
        }

        public Exception ExceptionObject { get; }

        public bool Handled { get; set; }
    }

    public sealed class DependencyProperty
    {
        internal DependencyProperty(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        internal object DefaultValue { get; }
    }

    public class PropertyPath
    {
        public PropertyPath(DependencyProperty property)
        {
            Property = property;
        }

        internal DependencyProperty Property { get; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        public object GetValue(DependencyProperty dp)
        {
            return values.TryGetValue(dp, out object value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // Any object is stored as given, whereas Silverlight throws when the value does not
            // fit the property's type.
            values[dp] = value;
        }
    }

    public sealed class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = new DependencyProperty(1.0);

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Visibility Visibility { get; set; }

        public Transform RenderTransform { get; set; }

        public UIElement Parent { get; internal set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;

        public bool CaptureMouse()
        {
            // Captures nothing and always reports success, and ReleaseMouseCapture does nothing.
            // Mouse events still go only to the element that RaiseMouse is called on and its
            // parents, whereas in Silverlight a captured element gets the mouse events until
            // capture is released.
            return true;
        }

        public void ReleaseMouseCapture()
        {
        }

        /// <summary>The plug-in's part: a mouse event at a point on the page, routed from this element up until handled.</summary>
        public void RaiseMouse(MouseEvent kind, Point position)
        {
            MouseButtonEventArgs args = new MouseButtonEventArgs(position);
            for (UIElement element = IsReachable() ? this : null; element != null && !args.Handled; element = element.Parent)
            {
                switch (kind)
                {
                    case MouseEvent.LeftButtonDown:
                        element.MouseLeftButtonDown?.Invoke(element, args);
                        break;
                    case MouseEvent.LeftButtonUp:
                        element.MouseLeftButtonUp?.Invoke(element, args);
                        break;
                    case MouseEvent.Move:
                        element.MouseMove?.Invoke(element, args);
                        break;
                    // MouseEnter and MouseLeave climb the parents here too, though in Silverlight
                    // they are not routed and reach only the element itself.
                    case MouseEvent.Enter:
                        element.MouseEnter?.Invoke(element, args);
                        break;
                    case MouseEvent.Leave:
                        element.MouseLeave?.Invoke(element, args);
                        break;
                }
            }
        }

        internal bool IsReachable()
        {
            return Visibility == Visibility.Visible && (Parent == null || Parent.IsReachable());
        }
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();
        private double width = double.NaN;
        private double height = double.NaN;

        public string Name { get; set; }

        public object DataContext { get; set; }

        public double Width
        {
            get { return width; }
            // SizeChanged is raised on each set, even with an unchanged value and before any
            // layout, whereas Silverlight raises it after layout once ActualWidth or ActualHeight
            // has changed.
            set { width = value; SizeChanged?.Invoke(this, new SizeChangedEventArgs()); }
        }

        public double Height
        {
            get { return height; }
            set { height = value; SizeChanged?.Invoke(this, new SizeChangedEventArgs()); }
        }

        public double ActualWidth
        {
            // ActualWidth and ActualHeight just echo Width and Height, with NaN giving 0.
            // Silverlight computes them in layout, so an element sized by its parent or content
            // reads 0 here.
            get { return double.IsNaN(width) ? 0 : width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(height) ? 0 : height; }
        }

        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        public object FindName(string name)
        {
            return Names.GetValueOrDefault(name);
        }

        public void UpdateLayout()
        {
            LayoutUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public event StartupEventHandler Startup;
        /// <summary>
        /// Nothing here raises Exit, while Silverlight raises it as the application shuts down.
        /// </summary>
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>The plug-in's part: raises Startup once the application is made.</summary>
        public void RaiseStartup()
        {
            Startup?.Invoke(this, new StartupEventArgs());
        }

        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, XDocument.Load(GetResourceStream(resourceLocator).Stream).Root);
        }

        /// <summary>The resource that "/Assembly Name;component/Path" names, or null.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string[] parts = uriResource.OriginalString.TrimStart('/').Split(";component/");
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0]);
            Stream stream = assembly?.GetManifestResourceStream(parts[1]);
            return stream == null ? null : new StreamResourceInfo(stream);
        }
    }
}

namespace System.Windows.Threading
{
    using System.Diagnostics;
    using System.Threading;

    /// <summary>The one UI thread's queue; the host or a test runs it.</summary>
    public class Dispatcher
    {
        private readonly List<(long Due, Action Work)> queue = new List<(long Due, Action Work)>();
        private readonly Context context;

        internal Dispatcher()
        {
            context = new Context(this);
        }

        /// <summary>Asynchronous operations (WebClient's) started on the UI thread whose completion has not yet run there.</summary>
        public int PendingOperations { get; private set; }

        public void BeginInvoke(Action a)
        {
            Post(TimeSpan.Zero, a);
        }

        internal void Post(TimeSpan delay, Action work)
        {
            lock (queue)
            {
                queue.Add((Environment.TickCount64 + (long)delay.TotalMilliseconds, work));
                Monitor.Pulse(queue);
            }
        }

        /// <summary>Makes the calling thread the UI thread: its SynchronizationContext posts to this queue.</summary>
        public void Enter()
        {
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Runs the queue on the calling thread until the condition holds (true) or the time is up (false).</summary>
        public bool Run(Func<bool> until, TimeSpan limit)
        {
            Enter();
            Stopwatch clock = Stopwatch.StartNew();
            while (!until())
            {
                if (clock.Elapsed > limit)
                {
                    return false;
                }
                Action work = null;
                lock (queue)
                {
                    int next = queue.FindIndex(item => item.Due <= Environment.TickCount64);
                    if (next < 0)
                    {
                        Monitor.Wait(queue, 5);
                        continue;
                    }
                    work = queue[next].Work;
                    queue.RemoveAt(next);
                }
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(ex);
                    Application.Current?.OnUnhandledException(args);
                    if (!args.Handled)
                    {
                        throw;
                    }
                }
            }
            return true;
        }

        private sealed class Context : SynchronizationContext
        {
            private readonly Dispatcher dispatcher;

            public Context(Dispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                dispatcher.BeginInvoke(() => d(state));
            }

            public override void OperationStarted()
            {
                dispatcher.PendingOperations++;
            }

            public override void OperationCompleted()
            {
                dispatcher.BeginInvoke(() => dispatcher.PendingOperations--);
            }
        }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }
}

namespace System.Windows.Browser
{
    /// <summary>The browser page: a navigation is recorded (the page is gone), a script is recorded and printed.</summary>
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public class HtmlWindow
    {
        public Uri NavigatedTo { get; set; }

        public List<string> Scripts { get; } = new List<string>();

        public void Navigate(Uri navigateToUri)
        {
            NavigatedTo = navigateToUri;
        }

        /// <summary>
        /// Always returns null, where Silverlight returns the script's result.
        /// </summary>
        public object Eval(string code)
        {
            Scripts.Add(code);
            Console.WriteLine(code);
            return null;
        }
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>The running application's settings, in memory.</summary>
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        public static IsolatedStorageSettings ApplicationSettings { get; } = new IsolatedStorageSettings();

        public bool Contains(string key)
        {
            return ContainsKey(key);
        }
    }
}
