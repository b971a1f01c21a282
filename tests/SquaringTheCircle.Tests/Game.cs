using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using Xunit;

// The stand-in of Silverlight's runtime has one UI thread: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Squaring_the_Circle.Tests
{
    /// <summary>Plays the game as the plug-in would: on this thread's queue, its web requests sent to 127.0.0.1.</summary>
    internal static class Game
    {
        public static readonly Dispatcher Queue = Deployment.Current.Dispatcher;

        /// <summary>This thread becomes the UI thread of a new page; no score server answers on 127.0.0.1 yet.</summary>
        public static int Begin()
        {
            // Binding port 0 lets the system pick a free loopback port. It is released at once so
            // that ScoreServer can bind the same number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Queue.Enter();
            // Every web request from the game goes through this proxy, whatever its host. With
            // nothing listening on the port, the requests fail instead of reaching the network.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            // Clears what an earlier test left behind: the navigation, reported scripts and saved
            // settings such as "mute".
            HtmlPage.Window.NavigatedTo = null;
            HtmlPage.Window.Scripts.Clear();
            IsolatedStorageSettings.ApplicationSettings.Clear();
            return port;
        }

        public static ScoreServer.ScoreServer Serve()
        {
            return new ScoreServer.ScoreServer(Begin());
        }

        public static MainPage NewPage()
        {
            Begin();
            return new MainPage();
        }

        public static T Find<T>(MainPage page, string name)
        {
            return (T)page.FindName(name);
        }

        public static bool RunUntil(Func<bool> condition, double seconds = 5)
        {
            return Queue.Run(condition, TimeSpan.FromSeconds(seconds));
        }

        public static void Play(MainPage page)
        {
            // The home screen must hold exactly one Button. Single throws on none or several.
            Find<Canvas>(page, "canvas1").Children.OfType<Button>().Single().RaiseClick();
        }

        public static Grid ShowMenu(MainPage page, int button)
        {
            Grid menu = Find<Grid>(page, "canvasMain");
            // The menu is shown directly rather than reached by playing. The tests use child 0 for
            // play again, 1 for high scores and 2 for more games.
            menu.Visibility = Visibility.Visible;
            return (Grid)menu.Children[button];
        }

        /// <summary>One try: a square whose area is `ratio` times the circle's radius squared; returns the pi that it gives.</summary>
        public static double Try(MainPage page, double ratio)
        {
            Canvas play = Find<Canvas>(page, "canvasMask");
            TextBlock timesLeft = Find<TextBlock>(page, "tbScore");
            string before = timesLeft.Text;
            double r = play.Children.OfType<Ellipse>().Last().Width / 2;
            double diagonal = Math.Sqrt(2 * ratio) * r;
            play.RaiseMouse(MouseEvent.LeftButtonDown, new Point(0, 0));
            play.RaiseMouse(MouseEvent.Move, new Point(diagonal, 0));
            play.RaiseMouse(MouseEvent.LeftButtonUp, new Point(diagonal, 0));
            // The try counts only once the "TIMES LEFT" text changes. This fails after 5 s.
            Assert.True(RunUntil(() => timesLeft.Text != before));
            // side is half the drag, so the result equals ratio. With r = 100 and ratio 2.5:
            // diagonal ≈ 223.6, side ≈ 111.8, 2·111.8² ≈ 25000, and 25000 / 100² = 2.5.
            double side = diagonal / 2;
            return (side * side + side * side) / (r * r);
        }

        /// <summary>Whether a mouse down in the play area adds a MediaElement to the page, as the game's sounds do.</summary>
        public static bool MakesSound(MainPage page)
        {
            Canvas play = Find<Canvas>(page, "canvasMask");
            play.RaiseMouse(MouseEvent.LeftButtonDown, new Point(5, 5));
            play.RaiseMouse(MouseEvent.LeftButtonUp, new Point(5, 5));
            // False means no MediaElement appeared within half a second.
            return RunUntil(() => Find<Grid>(page, "LayoutRoot").Children.OfType<MediaElement>().Any(), 0.5);
        }

        public static string Post(string page, string form)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                return wc.UploadString("http://games1.bravalor.com/" + page, form);
            }
        }
    }
}
