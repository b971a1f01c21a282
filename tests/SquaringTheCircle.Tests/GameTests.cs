/*
 * Drives the game's page through its own UI events on the one queue that Game sets up, and checks
 * what the player would see: start-up and leaving the page, tries and their pi, the end of a
 * round, home, sound, menu, error reporting and the hint balloon. Each test begins with
 * Game.Begin, directly or through NewPage, so navigation, scripts and saved settings start empty.
 * No score server runs here, so the proxy port that Begin picks has no listener.
 */
using System;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Xunit;

namespace Squaring_the_Circle.Tests
{
    public class GameTests
    {
        /// <summary>
        /// Shared with the high-score tests, which run it with a server that answers the site-lock
        /// request with 403; here nothing listens at all, and either way the page must navigate
        /// away within RunUntil's 5 seconds.
        /// </summary>
        internal static void AssertStartLeavesThePage()
        {
            App app = new App();
            app.RaiseStartup();

            // Checked before the queue is pumped, so Startup must set the root visual itself.
            Assert.IsType<MainPage>(app.RootVisual);
            Assert.True(Game.RunUntil(() => HtmlPage.Window.NavigatedTo != null));
            Assert.Equal("http://www.games.example/Applications/Circle/index.php", HtmlPage.Window.NavigatedTo.ToString());
        }

        [Fact]
        public void StartShowsTheGameAndTheFailedSiteLockCheckLeavesThePage()
        {
            // Begin clears NavigatedTo; without it, a navigation left by an earlier test would end
            // the wait at once.
            Game.Begin();
            AssertStartLeavesThePage();
        }

        [Fact]
        public void PlayHidesTheHomeScreenAndShowsThePlayArea()
        {
            MainPage page = Game.NewPage();
            Game.Play(page);

            Assert.Equal(Visibility.Collapsed, Game.Find<Canvas>(page, "canvas1").Visibility);
            Assert.Equal(Visibility.Visible, Game.Find<Canvas>(page, "canvasMask").Visibility);
        }

        [Fact]
        public void OneTryShowsThePiThatTheSquareGives()
        {
            MainPage page = Game.NewPage();
            Game.Play(page);
            // Ratio 2.5 drags a diagonal of √5·r, so the square gives 2·(√5·r/2)²/r² = 2.5 up to
            // rounding; the label must match that double's invariant text exactly.
            double pi = Game.Try(page, 2.5);

            Assert.Equal("TIMES LEFT: 4", Game.Find<TextBlock>(page, "tbScore").Text);
            Assert.Contains(Game.Find<Canvas>(page, "canvasMask").Children.OfType<TextBlock>(), t => t.Text == "PI = " + pi.ToString(CultureInfo.InvariantCulture));
        }

        [Fact]
        public void FiveTriesEndTheRoundWithTheirScoreAndPi()
        {
            MainPage page = Game.NewPage();
            Game.Play(page);
            for (int i = 0; i < 5; i++)
            {
                Game.Try(page, 2.5);
            }

            // As 1 − (π − p)/π = p/π, this is 1e9·(p/π)²: for p = 2.5 about 0.7958² · 1e9 ≈
            // 633,257,000, and the shown text may differ from it by under one point.
            double score = 1.0E9 * Math.Pow(1 - (Math.PI - 2.5) / Math.PI, 2);
            Assert.Equal(Visibility.Visible, Game.Find<Grid>(page, "canvasFinalInfo").Visibility);
            Assert.InRange(double.Parse(Game.Find<Run>(page, "tbScore2").Text, CultureInfo.InvariantCulture), score - 1, score + 1);
            Assert.Equal(2.5, double.Parse(Game.Find<Run>(page, "tbScore3").Text, CultureInfo.InvariantCulture), 6);
        }

        [Fact]
        public void AClickWithNoDragCountsNoTry()
        {
            MainPage page = Game.NewPage();
            Game.Play(page);
            Canvas play = Game.Find<Canvas>(page, "canvasMask");
            // Down and up at one point draw no square: the wait must time out with no result
            // label, and all 5 tries remain.
            play.RaiseMouse(MouseEvent.LeftButtonDown, new Point(50, 50));
            play.RaiseMouse(MouseEvent.LeftButtonUp, new Point(50, 50));

            Assert.False(Game.RunUntil(() => play.Children.OfType<TextBlock>().Any(), 1.5));
            Assert.Equal("TIMES LEFT: 5", Game.Find<TextBlock>(page, "tbScore").Text);
        }

        [Fact]
        public void HomeGoesBackToTheHomeScreenStartsNoSquareAndResetsTheTries()
        {
            MainPage page = Game.NewPage();
            Game.Play(page);
            Game.Try(page, 2.5);
            Canvas play = Game.Find<Canvas>(page, "canvasMask");
            // The first child of HighResultCanvas is the home control, which reacts to a mouse
            // down alone.
            Game.Find<Canvas>(page, "HighResultCanvas").Children[0].RaiseMouse(MouseEvent.LeftButtonDown, new Point(5, 5));

            Assert.Equal(Visibility.Visible, Game.Find<Canvas>(page, "canvas1").Visibility);
            Assert.Equal(Visibility.Collapsed, play.Visibility);
            Assert.All(play.Children.OfType<Path>(), square => Assert.Equal(Visibility.Collapsed, square.Visibility));
            Assert.Equal("TIMES LEFT: 5", Game.Find<TextBlock>(page, "tbScore").Text);
        }

        [Fact]
        public void TheSoundControlTogglesItsIconsAndIsSavedForTheNextGame()
        {
            MainPage page = Game.NewPage();
            Game.Play(page);
            // Sound starts on: a press in the play area adds a MediaElement.
            Assert.True(Game.MakesSound(page));

            Path muteOff = Game.Find<Path>(page, "pathMute_off");
            muteOff.Parent.RaiseMouse(MouseEvent.LeftButtonDown, new Point(45, 5));
            Assert.Equal(Visibility.Collapsed, muteOff.Visibility);
            Assert.Equal(Visibility.Collapsed, Game.Find<Path>(page, "pathMute_on").Visibility);
            // Muting is saved as the boxed bool true, hence the compare with an object.
            Assert.Equal(true, IsolatedStorageSettings.ApplicationSettings["mute"]);

            // No Begin here, since Begin clears ApplicationSettings and the second page must read
            // the saved mute value when it is built.
            MainPage next = new MainPage();
            Game.Play(next);
            Assert.Equal(Visibility.Collapsed, Game.Find<Path>(next, "pathMute_off").Visibility);
            Assert.False(Game.MakesSound(next));

            Game.Find<Path>(next, "pathMute_on").Parent.RaiseMouse(MouseEvent.LeftButtonDown, new Point(45, 5));
            Assert.Equal(Visibility.Visible, Game.Find<Path>(next, "pathMute_on").Visibility);
            Assert.Equal(false, IsolatedStorageSettings.ApplicationSettings["mute"]);
        }

        [Fact]
        public void ContinueFromTheResultPanelShowsTheMenu()
        {
            MainPage page = Game.NewPage();
            Grid result = Game.Find<Grid>(page, "canvasFinalInfo");
            result.Visibility = Visibility.Visible;
            // The panel is shown by hand instead of playing five tries; btn_NoSubmit must hide it
            // and show the menu.
            Game.Find<Button>(page, "btn_NoSubmit").RaiseClick();

            Assert.Equal(Visibility.Collapsed, result.Visibility);
            Assert.Equal(Visibility.Visible, Game.Find<Grid>(page, "canvasMain").Visibility);
        }

        [Fact]
        public void HoveringOverAMenuButtonOutlinesItsPath()
        {
            Grid button = Game.ShowMenu(Game.NewPage(), 0);
            Path shape = (Path)button.Children[0];

            // Enter sets a white stroke 2 wide; Leave sets Stroke back to null.
            button.RaiseMouse(MouseEvent.Enter, new Point(5, 5));
            Assert.Equal(Colors.White, ((SolidColorBrush)shape.Stroke).Color);
            Assert.Equal(2, shape.StrokeThickness);

            button.RaiseMouse(MouseEvent.Leave, new Point(5, 5));
            Assert.Null(shape.Stroke);
        }

        [Fact]
        public void MoreGamesNavigatesToThePublishersGames()
        {
            // Menu child 2 navigates on mouse down, read without pumping the queue.
            Game.ShowMenu(Game.NewPage(), 2).RaiseMouse(MouseEvent.LeftButtonDown, new Point(5, 5));

            Assert.Equal("http://games1.bravalor.com/newindex.php", HtmlPage.Window.NavigatedTo.ToString());
        }

        [Fact]
        public void AnUnhandledErrorIsReportedToThePage()
        {
            Game.Begin();
            App app = new App();
            app.RaiseStartup();
            // Thrown from queued work, so only the App's unhandled-error handling can report it;
            // Begin emptied Scripts, so the report is the first script.
            Game.Queue.BeginInvoke(() => throw new InvalidOperationException("on the queue"));

            Assert.True(Game.RunUntil(() => HtmlPage.Window.Scripts.Count > 0));
            Assert.StartsWith("throw new Error(\"Unhandled Error in Silverlight Application ", HtmlPage.Window.Scripts[0]);
        }

        [Fact]
        public void TheHintBalloonsOutlineFollowsTheSizeOfItsText()
        {
            Balloon balloon = Game.Find<Balloon>(Game.NewPage(), "hintBalloon");
            TextBlock text = (TextBlock)balloon.FindName("TheText");
            // The outline runs 20 beyond the text each way: 200 × 40 text gives corners (220, 0),
            // (220, 60) and (0, 60), with no layout pass.
            text.Width = 200;
            text.Height = 40;

            Assert.Equal(new Point(220, 0), ((LineSegment)balloon.FindName("LineSegment1")).Point);
            Assert.Equal(new Point(220, 60), ((LineSegment)balloon.FindName("LineSegment2")).Point);
            Assert.Equal(new Point(0, 60), ((LineSegment)balloon.FindName("LineSegment3")).Point);
        }
    }
}
