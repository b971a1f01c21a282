/*
 * Checks the game's traffic with the score server that Game.Serve starts on the proxy port:
 * submitting a round, listing the high scores, starting again and the site-lock check. Results are
 * seeded through Game.Post, which goes through the same proxy, and each test disposes its own
 * server.
 */
using System;
using System.Collections.Generic;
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
    public class HighScoreTests
    {
        [Fact]
        public void SubmitSendsTheResultAndShowsThePlayersRowInRed()
        {
            using ScoreServer.ScoreServer server = Game.Serve();
            // Seeded scores above and below the round's ≈633,257,000 put the player's row at place
            // 2 of 3.
            Game.Post("mobile.php", "name=Bob&score=999999999&pi=3.14&stz=offline&type=new");
            Game.Post("mobile.php", "name=Carol&score=1&pi=0.1&stz=offline&type=new");
            MainPage page = new MainPage();
            Game.Play(page);
            for (int i = 0; i < 5; i++)
            {
                Game.Try(page, 2.5);
            }
            List<DataGridRow> rows = new List<DataGridRow>();
            // Rows are collected as the grid loads them, so the handler must be attached before
            // Submit starts the load.
            Game.Find<DataGrid>(page, "HightResultList").LoadingRow += (sender, e) => rows.Add(e.Row);
            Game.Find<TextBox>(page, "tb_UserName").Text = "Alice";
            Game.Find<Button>(page, "btn_Submit").RaiseClick();

            Assert.Equal(Visibility.Visible, Game.Find<Grid>(page, "canvasHighResult").Visibility);
            Assert.True(Game.RunUntil(() => rows.Count == 3));
            // type=all returns every stored row; the submitted score must equal the text shown in
            // tbScore2.
            Assert.Contains("name=Alice&score=" + Game.Find<Run>(page, "tbScore2").Text + "&", Game.Post("mobile.php", "type=all"));
            // A row with no Foreground brush gives null and does not match; exactly one row is
            // red.
            DataGridRow red = Assert.Single(rows, row => ((SolidColorBrush)row.Foreground)?.Color == Colors.Red);
            Assert.Equal(("2", "Alice"), (((Data)red.DataContext).Place, ((Data)red.DataContext).Name));
        }

        [Fact]
        public void HighScoresFromTheMenuListTheRowsInPlaceOrder()
        {
            using ScoreServer.ScoreServer server = Game.Serve();
            Game.Post("mobile.php", "name=Carol&score=10&pi=3.0&stz=offline&type=new");
            Game.Post("mobile.php", "name=Bob&score=20&pi=3.1&stz=offline&type=new");
            MainPage page = new MainPage();
            DataGrid grid = Game.Find<DataGrid>(page, "HightResultList");
            // Menu child 1 opens the list; the server sorts by score, highest first, so the
            // score-20 row is place 1.
            Game.ShowMenu(page, 1).RaiseMouse(MouseEvent.LeftButtonDown, new Point(5, 5));

            Assert.Equal(Visibility.Visible, Game.Find<Grid>(page, "canvasHighResult").Visibility);
            Assert.True(Game.RunUntil(() => grid.ItemsSource.Cast<Data>().Count() == 2));
            Assert.Equal(new[] { "1 Bob 20 3.1", "2 Carol 10 3.0" }, grid.ItemsSource.Cast<Data>().Select(d => d.Place + " " + d.Name + " " + d.Score + " " + d.Pi));
            // The server sends the time as Unix seconds; it is shown as the local short date
            // followed by " at ".
            Assert.All(grid.ItemsSource.Cast<Data>(), d => Assert.StartsWith(DateTime.Now.ToShortDateString() + " at ", d.Time));
        }

        [Fact]
        public void PlayAgainStartsANewRoundAndAsksForTheBestResult()
        {
            using ScoreServer.ScoreServer server = Game.Serve();
            Game.Post("mobile.php", "name=Bob&score=20&pi=3.1&stz=offline&type=new");
            MainPage page = new MainPage();
            Canvas play = Game.Find<Canvas>(page, "canvasMask");
            Ellipse oldCircle = play.Children.OfType<Ellipse>().Single();
            // Menu child 0 starts a new round and asks the server for the best result.
            Game.ShowMenu(page, 0).RaiseMouse(MouseEvent.LeftButtonDown, new Point(5, 5));

            // Waits for the menu to hide and the queue to empty, then pumps 0.1 s more so that a
            // late reply could still write an error script.
            Assert.True(Game.RunUntil(() => Game.Find<Grid>(page, "canvasMain").Visibility == Visibility.Collapsed && Game.Queue.PendingOperations == 0));
            Game.RunUntil(() => false, 0.1);
            Assert.Empty(HtmlPage.Window.Scripts);
            // The old circle is removed and exactly one new one is drawn.
            Assert.DoesNotContain(oldCircle, play.Children);
            Assert.Single(play.Children.OfType<Ellipse>());
        }

        [Fact]
        public void WithNoServerSubmitHighScoresAndPlayAgainReportNoError()
        {
            // No server: the proxy port has no listener, so each request fails; the result panel
            // is shown by hand before Submit.
            MainPage page = Game.NewPage();
            Game.Find<Grid>(page, "canvasFinalInfo").Visibility = Visibility.Visible;
            Game.Find<Button>(page, "btn_Submit").RaiseClick();
            Game.ShowMenu(page, 1).RaiseMouse(MouseEvent.LeftButtonDown, new Point(5, 5));
            Game.ShowMenu(page, 0).RaiseMouse(MouseEvent.LeftButtonDown, new Point(5, 5));

            // Up to 10 seconds for all three failing requests to finish; afterwards no error
            // script is written and the list stays empty.
            Assert.True(Game.RunUntil(() => Game.Queue.PendingOperations == 0, 10));
            Game.RunUntil(() => false, 0.1);
            Assert.Empty(HtmlPage.Window.Scripts);
            Assert.Empty(Game.Find<DataGrid>(page, "HightResultList").ItemsSource.Cast<Data>());
        }

        [Fact]
        public void StartWithTheServerRunningIsRefusedTheSiteLockCheck()
        {
            using ScoreServer.ScoreServer server = Game.Serve();
            // The server refuses the site-lock request with 403, which must lead to the same
            // navigation as finding no listener.
            GameTests.AssertStartLeavesThePage();
        }
    }
}
