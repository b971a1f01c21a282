// Stand-in for the Silverlight plug-in in its browser page: it makes the UI thread, creates the game's App,
// raises Startup and runs the queue until the page navigates away.
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Threading;

namespace Host
{
    public static class Host
    {
        public static void Main()
        {
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            dispatcher.Enter();

            Squaring_the_Circle.App app = new Squaring_the_Circle.App();
            app.RaiseStartup();
            Console.WriteLine("Root visual: " + app.RootVisual.GetType());

            dispatcher.Run(() => HtmlPage.Window.NavigatedTo != null, TimeSpan.MaxValue);
            Console.WriteLine("Navigated to " + HtmlPage.Window.NavigatedTo);
        }
    }
}
