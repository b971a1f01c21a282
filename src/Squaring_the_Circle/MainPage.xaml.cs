/*
 * Runs a browser game in which the player drags a square over a randomly placed circle and tries
 * to give the square the same area as the circle. The ratio of the square's area to the circle's
 * squared radius is the player's estimate of pi. The mouse down, move and up handlers share the
 * fields paint, pathNewRect and circle. Releasing the mouse starts a frame-by-frame morph that
 * turns the square into a circle of equal area centered on the target. After five rounds the
 * averaged score and pi are shown and can be posted to a remote high-score list, which is fetched
 * asynchronously and parsed into a DataGrid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Resources;
using System.Windows.Controls.Primitives;
using System.IO.IsolatedStorage;
using System.Net;
using System.IO;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Browser;

using System.Windows.Threading;

namespace Squaring_the_Circle
{
    /// <summary>
    /// Game state lives in private fields shared by the mouse handlers, the morph animation
    /// callback and the high-score web calls; InitializeComponent fills the element fields, and
    /// init must run after it.
    /// </summary>
    public class MainPage : UserControl
    {
        /// <summary>
        /// Each element field is assigned in InitializeComponent from a XAML name that often
        /// differs from the field name, for example PlayCanvas from canvasMask.
        /// </summary>
        internal Grid RootGrid;
        internal Canvas BackgroundCanvas;
        internal Canvas PlayCanvas;
        internal Grid OverlayGrid;
        internal TextBlock AttemptsText;
        internal Canvas ScoreCanvas;
        internal System.Windows.Shapes.Path MuteIcon;
        internal System.Windows.Shapes.Path UnmuteIcon;
        internal Canvas MenuCanvas;
        internal Canvas HomeScreen;
        internal Balloon InfoBalloon;
        internal Rectangle FrameRectangle;
        internal ScaleTransform ScaleToFitWindow;
        internal Grid ResultPanel;
        internal Run ScoreRun;
        internal Run PiRun;
        internal TextBox UserNameBox;
        internal Button SubmitButton;
        internal Button NoSubmitButton;
        internal Grid HighScorePanel;
        internal DataGrid HighResultsGrid;
        internal Button ContinueToGameButton;
        internal Grid ContinuePanel;

        /// <summary>
        /// Set on the first InitializeComponent call so the XAML is loaded only once.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// True from the mouse-down that starts a drag until the mouse-up that ends it; MouseMove
        /// reshapes the square only while it is set.
        /// </summary>
        bool paint;
        /// <summary>
        /// Rounds finished in the current game; the fifth one ends the game and sets this back to
        /// 0.
        /// </summary>
        int hits;
        /// <summary>
        /// The square for this round; DrawSquare replaces it with a new path each round, and
        /// earlier paths stay on the canvas until init removes them.
        /// </summary>
        System.Windows.Shapes.Path pathNewRect;
        Ellipse circle;
        Random rand;

        /// <summary>
        /// Upper cap for the pi estimate, so an oversized square counts as a ratio of 2π, which
        /// Angle2Sqr scores as 0.
        /// </summary>
        const double PI2 = 2 * Math.PI;

        /// <summary>
        /// True while the release morph runs; mouse-down ignores clicks until the final frame
        /// clears it.
        /// </summary>
        Boolean anim;

        public MainPage()
        {
            // Must run first, because the settings check and init below use element fields it
            // fills.
            InitializeComponent();

            rand = new Random();
            mute = false;

            // Restores the mute choice saved by Mute_MouseLeftButtonDown; with no saved value,
            // sound stays on.
            if (IsolatedStorageSettings.ApplicationSettings.Contains("mute"))
            {
                mute = (bool?)IsolatedStorageSettings.ApplicationSettings["mute"];

                if (mute == true)
                {
                    MuteIcon.Visibility = Visibility.Collapsed;
                    UnmuteIcon.Visibility = Visibility.Collapsed;
                }
            }

            // Starts the first game with a fresh circle and square.
            init();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new System.Uri("/Squaring the Circle;component/MainPage.xaml", System.UriKind.Relative));
            this.RootGrid = ((Grid)(this.FindName("LayoutRoot")));
            this.BackgroundCanvas = ((Canvas)(this.FindName("MainCanvas")));
            this.PlayCanvas = ((Canvas)(this.FindName("canvasMask")));
            this.OverlayGrid = ((Grid)(this.FindName("pathNewRect")));
            this.AttemptsText = ((TextBlock)(this.FindName("tbScore")));
            this.ScoreCanvas = ((Canvas)(this.FindName("Flash")));
            this.MuteIcon = ((System.Windows.Shapes.Path)(this.FindName("pathMute_off")));
            this.UnmuteIcon = ((System.Windows.Shapes.Path)(this.FindName("pathMute_on")));
            this.MenuCanvas = ((Canvas)(this.FindName("HighResultCanvas")));
            this.HomeScreen = ((Canvas)(this.FindName("canvas1")));
            this.InfoBalloon = ((Balloon)(this.FindName("hintBalloon")));
            this.FrameRectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("rectHintTools")));
            this.ScaleToFitWindow = ((System.Windows.Media.ScaleTransform)(this.FindName("scaleToFitWin")));
            this.ResultPanel = ((Grid)(this.FindName("canvasFinalInfo")));
            this.ScoreRun = ((System.Windows.Documents.Run)(this.FindName("tbScore2")));
            this.PiRun = ((System.Windows.Documents.Run)(this.FindName("tbScore3")));
            this.UserNameBox = ((System.Windows.Controls.TextBox)(this.FindName("tb_UserName")));
            this.SubmitButton = ((System.Windows.Controls.Button)(this.FindName("btn_Submit")));
            this.NoSubmitButton = ((System.Windows.Controls.Button)(this.FindName("btn_NoSubmit")));
            this.HighScorePanel = ((Grid)(this.FindName("canvasHighResult")));
            this.HighResultsGrid = ((System.Windows.Controls.DataGrid)(this.FindName("HightResultList")));
            this.ContinueToGameButton = ((System.Windows.Controls.Button)(this.FindName("btn_ContinueToGame")));
            this.ContinuePanel = ((Grid)(this.FindName("canvasMain")));
        }

        /// <summary>
        /// Adds a new translucent yellow target circle to the play canvas at a random size and
        /// position.
        /// </summary>
        private void DrawCircle()
        {
            // NextDouble is in [0, 1), so the diameter lies in [100, 300).
            double diameter = 100 + rand.NextDouble() * 200;

            circle = new Ellipse();
            circle.Width = diameter;
            circle.Height = diameter;
            circle.Fill = new SolidColorBrush(Colors.Yellow);
            circle.Opacity = 0.3;

            // Subtracting the size keeps the circle inside a 640 by 480 area; a circle 200 wide
            // gets a left edge from 0 up to 440.
            Canvas.SetLeft(circle, rand.NextDouble() * (640 - circle.Width));
            Canvas.SetTop(circle, rand.NextDouble() * (480 - circle.Height));

            circle.Visibility = Visibility.Visible;
            PlayCanvas.Children.Add(circle);
        }

        /// <summary>
        /// Builds the square as a closed figure of four ArcSegments starting at (0, 0), so the same
        /// path can later be bent into a circle by changing the arc sizes; it starts hidden.
        /// </summary>
        private void DrawSquare()
        {
            pathNewRect = new System.Windows.Shapes.Path();
            pathNewRect.StrokeStartLineCap = PenLineCap.Round;
            pathNewRect.StrokeLineJoin = PenLineJoin.Bevel;
            pathNewRect.StrokeEndLineCap = PenLineCap.Round;
            pathNewRect.Stroke = new SolidColorBrush(Colors.White);
            pathNewRect.StrokeThickness = 3;
            pathNewRect.Opacity = 0.5;
            pathNewRect.Visibility = Visibility.Collapsed;

            PathFigure fig = new PathFigure();
            fig.StartPoint = new Point(0, 0);
            // Corner order is relied on elsewhere: Segments[0] ends the first side, Segments[1] is
            // the corner opposite StartPoint, and Segments[3] closes back to the start.
            fig.Segments.Add(new ArcSegment() { Point = new Point(100, 0) });
            fig.Segments.Add(new ArcSegment() { Point = new Point(100, 100) });
            fig.Segments.Add(new ArcSegment() { Point = new Point(0, 100) });
            fig.Segments.Add(new ArcSegment() { Point = new Point(0, 0) });

            PathGeometry geo = new PathGeometry();
            geo.Figures.Add(fig);

            pathNewRect.Data = geo;

            ScaleTransform trans = new ScaleTransform();
            pathNewRect.RenderTransform = trans;

            PlayCanvas.Children.Add(pathNewRect);
            pathNewRect.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Begins a drag unless one is already in progress or the morph is running: it captures the
        /// mouse so move and up events still arrive outside the canvas, moves the path's origin to
        /// the click point and collapses all four corners onto it.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (paint == false)
            {
                if (anim == false)
                {

                    PlaySound("Audio/SquareBreath.mp3", TimeSpan.FromSeconds(200));
                    PlayCanvas.CaptureMouse();
                    paint = true;
                    pathNewRect.Visibility = Visibility.Visible;

                    Point mPos = e.GetPosition(PlayCanvas);
                    PathFigure fig = (pathNewRect.Data as PathGeometry).Figures[0];

                    // Drops the scale left by an earlier morph so MouseMove works in unscaled
                    // coordinates.
                    pathNewRect.RenderTransform = null;
                    Canvas.SetLeft(pathNewRect, mPos.X);
                    Canvas.SetTop(pathNewRect, mPos.Y);

                    // The figure is drawn relative to the path's Left and Top, so its start corner
                    // is the local origin.
                    mPos = new Point(0, 0);
                    fig.StartPoint = new Point(mPos.X, mPos.Y);

                    (fig.Segments[0] as ArcSegment).Point = new Point(mPos.X, mPos.Y);
                    (fig.Segments[1] as ArcSegment).Point = new Point(mPos.X, mPos.Y);
                    (fig.Segments[2] as ArcSegment).Point = new Point(mPos.X, mPos.Y);
                    (fig.Segments[3] as ArcSegment).Point = new Point(mPos.X, mPos.Y);

                    // A zero arc size draws each segment as a straight line, so the figure shows
                    // as a plain square while it is dragged.
                    for (int k = 0; k < 4; k++)
                    {
                        (fig.Segments[k] as ArcSegment).Size = new Size(0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Ends a drag, measures the square against the circle, adds this round's score and pi to
        /// the totals, then animates the square into a circle of equal area before moving to the
        /// next round or ending the game.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (paint == true)
            {
                PlayCanvas.ReleaseMouseCapture();
                paint = false;

                double a, b, r, squareX0, squareY0, circleX, circleY, squareX, squareY;
                double scale;
                double pi;
                DateTime startTime;
                PathFigure fig = (pathNewRect.Data as PathGeometry).Figures[0];

                // Radius of the target circle.
                r = circle.Width / 2;

                // Segments[0] minus StartPoint is one side vector, so a*a + b*b is the square's
                // area.
                a = (fig.Segments[0] as ArcSegment).Point.X - fig.StartPoint.X;
                // Returns without scoring or counting a round when either component of the side is
                // zero.
                if (a == 0) return;

                b = (fig.Segments[0] as ArcSegment).Point.Y - fig.StartPoint.Y;
                if (b == 0) return;

                // Worked example: a circle 200 wide has r = 100, so r*r = 10000; a square with
                // area 31400 gives a pi estimate of 3.14.
                pi = (a * a + b * b) / (r * r);

                pi = (pi > PI2) ? PI2 : pi;

                PlaySound("Audio/CircleBreath.mp3", TimeSpan.Zero);

                double tryScore, r1, remaining, R;
                Storyboard sb;

                tryScore = Angle2Sqr(pi);

                scoreTotal = scoreTotal + tryScore;
                piTotal = piTotal + pi;

                // Radius of a circle whose area equals the square's, since area = π·r1².
                r1 = Math.Sqrt((a * a + b * b) / Math.PI);

                // Half of the diagonal from StartPoint to the opposite corner gives r, the
                // distance from the square's center to each corner, which is the radius the arcs
                // reach at the end of the morph.
                a = (fig.Segments[1] as ArcSegment).Point.X - fig.StartPoint.X;
                b = (fig.Segments[1] as ArcSegment).Point.Y - fig.StartPoint.Y;

                a /= 2; b /= 2;
                r = Math.Sqrt(a * a + b * b);

                // Scaling by r1/r makes that circumscribed circle's area equal the square's; for a
                // side of 100, r1 ≈ 56.4 and r ≈ 70.7, so scale ≈ 0.80.
                scale = r1 / r;

                // Stops before animating when scale is not a number.
                if (double.IsNaN(scale)) return;

                // A zero-length storyboard finishes at once; its Completed handler restarts it,
                // which turns it into a per-frame loop for the morph.
                sb = new Storyboard();
                sb.Duration = TimeSpan.Zero;

                // Arcs 20 times wider than the half-diagonal bend only slightly, so the first
                // frame still looks like a square.
                R = r * 20;

                double deltaRadius = R - r;

                (fig.Segments[0] as ArcSegment).Size = new Size(R, R);

                // Original placement, used as the start of the position blend.
                squareX0 = (double)pathNewRect.GetValue(Canvas.LeftProperty);
                squareY0 = (double)pathNewRect.GetValue(Canvas.TopProperty);
                // The ScaleTransform scales about the path's local origin, so the scaled center
                // sits at SquareCenter times scale; setting Left to circleX - squareX then puts
                // that center on the circle's center.
                squareX = SquareCenter().X * scale;
                squareY = SquareCenter().Y * scale;

                circleX = (double)circle.GetValue(Canvas.LeftProperty) + circle.Width / 2;
                circleY = (double)circle.GetValue(Canvas.TopProperty) + circle.Height / 2;

                startTime = DateTime.Now;

                // Blocks new drags until the final frame runs.
                anim = true;

                // Runs once per frame: for the first 1100 ms it blends shape, scale and position
                // and restarts the storyboard; after that it applies the final state, counts the
                // round and either sets up the next round or ends the game.
                sb.Completed += (o, ee) =>
                {
                    DateTime now = DateTime.Now;
                    if ((now - startTime).TotalMilliseconds < 1100)
                    {
                        // remaining falls from 1 to 0 over the 1100 ms; at 550 ms it is 0.5.
                        remaining = (now - startTime).TotalMilliseconds / 1100;
                        remaining = 1 - remaining;

                        // The arc size eases from R toward r by remaining to the fourth power, so
                        // at remaining 0.5 only 1/16 of deltaRadius is left and most of the bend
                        // happens near the end.
                        for (int k = 0; k < 4; k++)
                        {
                            (fig.Segments[k] as ArcSegment).Size = new Size(r + Math.Pow(remaining, 4) * deltaRadius, r + Math.Pow(remaining, 4) * deltaRadius);
                        }

                        // Scale and position blend linearly: at remaining 0.5 the scale is halfway
                        // between 1 and scale, and the path is halfway between where it was drawn
                        // and its circle-centered spot.
                        pathNewRect.RenderTransform = new ScaleTransform() { ScaleX = (1 + (scale - 1) * (1 - remaining)), ScaleY = (1 + (scale - 1) * (1 - remaining)) };
                        pathNewRect.SetValue(Canvas.LeftProperty, ((circleX - squareX) * (1 - remaining) + squareX0 * remaining));
                        pathNewRect.SetValue(Canvas.TopProperty, ((circleY - squareY) * (1 - remaining) + squareY0 * remaining));

                        sb.Begin();
                        return;
                    }

                    // Final frame: arcs of radius r pass through all four corners, so the path
                    // becomes the square's circumscribed circle, scaled to the square's area and
                    // centered on the target.
                    for (int k = 0; k < 4; k++)
                    {
                        (fig.Segments[k] as ArcSegment).Size = new Size(r, r);
                    }

                    pathNewRect.RenderTransform = new ScaleTransform() { ScaleX = scale, ScaleY = scale };
                    pathNewRect.SetValue(Canvas.LeftProperty, (circleX - squareX));
                    pathNewRect.SetValue(Canvas.TopProperty, (circleY - squareY));
                    // Both shapes fade so later rounds drawn on top stand out.
                    pathNewRect.Opacity = 0.1;
                    circle.Opacity = 0.1;

                    //-------------- show angle value -----------

                    TextBlock t = new TextBlock();
                    // Labels the capped estimate at the circle's center; invariant formatting
                    // keeps a period as the decimal separator.
                    t.Text = "PI = " + pi.ToString(CultureInfo.InvariantCulture);
                    t.FontFamily = new FontFamily("Bold");

                    double xPos = (double)circle.GetValue(Canvas.LeftProperty) + circle.ActualWidth / 2 - t.ActualWidth / 2;

                    t.SetValue(Canvas.LeftProperty, xPos);

                    t.SetValue(Canvas.TopProperty, (double)circle.GetValue(Canvas.TopProperty) + circle.Height / 2);
                    t.Foreground = new SolidColorBrush(Colors.White);
                    t.Opacity = 0.5;

                    // Fades the label from 0.7 to 0.3 opacity over two seconds.
                    DoubleAnimation a1 = new DoubleAnimation();
                    a1.From = 0.7; a1.To = 0.3; a1.Duration = TimeSpan.FromSeconds(2);

                    Storyboard sb1 = new Storyboard();

                    Storyboard.SetTarget(a1, t);
                    Storyboard.SetTargetProperty(a1, new PropertyPath(TextBlock.OpacityProperty));
                    sb1.Children.Add(a1);

                    sb1.Begin();

                    PlayCanvas.Children.Add(t);
                    //---------------------------

                    scale = 1;//reset;
                    hits++;

                    AttemptsText.Text = "TIMES LEFT: " + (5 - hits).ToString();

                    // On the fifth round both totals become averages, and the average score is
                    // turned back into a pi value by Sqr2Angle, on the side of π where the average
                    // estimate fell.
                    if (hits >= 5)
                    {
                        scoreTotal /= 5;
                        piTotal /= 5;
                        // Example: an average score of 2.5e8 gives 1.5π if the average estimate
                        // was above π and 0.5π otherwise.
                        piTotal = Sqr2Angle(scoreTotal, piTotal > Math.PI);

                        PlaySound("Audio/end.mp3", TimeSpan.Zero);
                        ResultPanel.Visibility = Visibility.Visible;
                        ScoreRun.Text = Math.Round(scoreTotal).ToString(CultureInfo.InvariantCulture);
                        PiRun.Text = piTotal.ToString(CultureInfo.InvariantCulture);
                        // Resets the round count for the next game; the totals stay available to
                        // SubmitButton_Click until init clears them.
                        hits = 0;

                        anim = false;
                        return;
                    }

                    // Otherwise adds a new square and circle for the next round; this round's
                    // faded shapes stay on the canvas.
                    PlaySound("Audio/bell.mp3", TimeSpan.Zero);
                    DrawSquare();
                    DrawCircle();
                    anim = false;
                };

                // The start time is taken just before the loop begins, so the first frame measures
                // elapsed time from here.
                startTime = DateTime.Now;

                sb.Begin();
            }
        }

        /// <summary>
        /// Returns an empty collection at once and fills it when the server reply arrives; a grid
        /// bound to it shows rows as they are added.
        /// </summary>
        public ObservableCollection<Data> UpdateHighResultsList()
        {
            ObservableCollection<Data> res = new ObservableCollection<Data>();

            WebClient wc = new WebClient();

            wc.UploadStringCompleted += (s, e) =>
            {
                // Clearing first means each reply replaces the list rather than adding to it.
                res.Clear();

                if (e.Error != null)
                {
                    return;
                }

                string result = e.Result;

                // The reply is split on '&' into key=value tokens read four at a time as name,
                // score, time and pi; the Length - 1 bound stops before a final token such as the
                // empty one a trailing '&' leaves.
                string[] lines = result.Split('&');

                //------------------

                for (int li = 0; li < lines.Length - 1; li += 4)
                {
                    string[] nameField = lines[li].Split('=');
                    string[] scoreField = lines[li + 1].Split('=');
                    string[] timeField = lines[li + 2].Split('=');
                    string[] piField = lines[li + 3].Split('=');

                    // The time field is Unix time in seconds, converted to local time for display.
                    Int32 seconds = Convert.ToInt32(timeField[1]);
                    DateTime dtDateTime = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
                    dtDateTime = dtDateTime.AddSeconds(seconds);
                    dtDateTime = dtDateTime.ToLocalTime();

                    // Entries with a time of 0 or less are skipped, but Place comes from the token
                    // position, so a skipped entry leaves a gap in the numbering; the group at li
                    // = 8 is place 3 either way.
                    if (seconds <= 0)
                    {
                        continue;
                    }

                    res.Add(new Data()
                    {
                        Place = (li / 4 + 1).ToString(),
                        Name = nameField[1],
                        Score = scoreField[1],
                        Pi = piField[1],
                        Time = (piField[1] == 3.1418.ToString(CultureInfo.InvariantCulture)) && (nameField[1] == "1Slaphead") ? "Illuminati" : dtDateTime.ToShortDateString() + " at " + dtDateTime.ToShortTimeString(),
                    });
                }
            };

            // The request is a form post whose body asks for all entries.
            Uri address = new Uri("http://games1.bravalor.com/mobile.php", UriKind.Absolute);
            string datasent = "type=all";

            wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            wc.UploadStringAsync(address, datasent);

            return res;
        }

        /// <summary>
        /// Does the same fetch and parse as UpdateHighResultsList, then finds the first entry with
        /// the given name and score, stores its index in curNum for row coloring and scrolls that
        /// entry into view.
        /// </summary>
        public void UpdateHighResultsListWithSelection(DataGrid dataGrid, String _userName, String _score)
        {
            ObservableCollection<Data> res = new ObservableCollection<Data>();

            WebClient wc = new WebClient();

            wc.UploadStringCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    return;
                }

                string result = e.Result;

                string[] lines = result.Split('&');

                res.Clear();

                for (int li = 0; li < lines.Length - 1; li += 4)
                {
                    string[] nameField = lines[li].Split('=');
                    string[] scoreField = lines[li + 1].Split('=');
                    string[] timeField = lines[li + 2].Split('=');
                    string[] piField = lines[li + 3].Split('=');

                    Int32 seconds = Convert.ToInt32(timeField[1]);
                    DateTime dtDateTime = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
                    dtDateTime = dtDateTime.AddSeconds(seconds);
                    dtDateTime = dtDateTime.ToLocalTime();


                    if (seconds <= 0) continue;

                    res.Add(new Data()
                    {
                        Place = (li / 4 + 1).ToString(),
                        Name = nameField[1],
                        Score = scoreField[1],
                        Pi = piField[1],
                        Time = (piField[1] == 3.1418.ToString(CultureInfo.InvariantCulture)) && (nameField[1] == "1Slaphead") ? "Illuminati" : dtDateTime.ToShortDateString() + " at " + dtDateTime.ToShortTimeString(),
                    });
                }

                // If no entry matches, i ends at res.Count, so curNum matches no row and nothing
                // is scrolled.
                int i = 0;

                for (i = 0; i < res.Count; i++)
                {
                    if (res[i].Name == _userName && res[i].Score == _score)
                    {
                        break;
                    }
                }

                curNum = i;
                // ItemsSource is set only after curNum is updated so LoadingRow colors the new
                // rows correctly; UpdateLayout lets the grid build its rows before scrolling.
                dataGrid.ItemsSource = res;
                dataGrid.UpdateLayout();

                if (i < res.Count)
                {
                    dataGrid.ScrollIntoView(res[i], dataGrid.Columns[0]);
                }
            };

            Uri address = new Uri("http://games1.bravalor.com/mobile.php", UriKind.Absolute);
            string datasent = "type=all";

            wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            wc.UploadStringAsync(address, datasent);
        }

        /// <summary>
        /// Midpoint of the diagonal from StartPoint to Segments[1], in the path's local, unscaled
        /// coordinates.
        /// </summary>
        private Point SquareCenter()
        {
            PathFigure fig = (pathNewRect.Data as PathGeometry).Figures[0];

            double x0, y0, x1, y1;
            x0 = fig.StartPoint.X;
            y0 = fig.StartPoint.Y;
            x1 = (fig.Segments[1] as ArcSegment).Point.X;
            y1 = (fig.Segments[1] as ArcSegment).Point.Y;

            double centerX, centerY;

            centerX = (x0 + x1) / 2;
            centerY = (y0 + y1) / 2;

            return new Point(centerX, centerY);
        }

        /// <summary>
        /// While dragging, makes the cursor the corner opposite StartPoint and rotates the
        /// half-diagonal by ±90° about the center to get the other two corners, so the shape is
        /// always a square with that diagonal, at any angle.
        /// </summary>
        private void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            if (paint == true)
            {
                // Position in the path's own coordinates, which match the figure's local origin at
                // StartPoint.
                Point mPos = e.GetPosition(pathNewRect);
                PathFigure fig = (pathNewRect.Data as PathGeometry).Figures[0];

                double x0, y0, x1, y1;
                x0 = fig.StartPoint.X;
                y0 = fig.StartPoint.Y;
                x1 = mPos.X;
                y1 = mPos.Y;

                double centerX, centerY;

                centerX = (x0 + x1) / 2;
                centerY = (y0 + y1) / 2;

                double deltaX, deltaY;

                deltaX = centerX - x0;
                deltaY = centerY - y0;

                double deltaX1, deltaY1, deltaX2, deltaY2;

                // Example: start (0,0) and cursor (100,0) give center (50,0) and delta (50,0), so
                // the corners are (50,50) and (50,-50); the side (50,50) gives an area of 5000,
                // half the squared diagonal.
                deltaX1 = centerX - deltaY;
                deltaY1 = centerY + deltaX;

                deltaX2 = centerX + deltaY;
                deltaY2 = centerY - deltaX;

                (fig.Segments[0] as ArcSegment).Point = new Point(deltaX1, deltaY1);
                (fig.Segments[1] as ArcSegment).Point = new Point(x1, y1);
                (fig.Segments[2] as ArcSegment).Point = new Point(deltaX2, deltaY2);
                (fig.Segments[3] as ArcSegment).Point = new Point(x0, y0);
            }
        }

        /// <summary>
        /// Posts the name, score text and final pi as a form body marked as a new entry; when the
        /// post completes, the list is reloaded with that entry highlighted, while the panels
        /// switch at once.
        /// </summary>
        private void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            WebClient wc = new WebClient();

            Uri address = new Uri("http://games1.bravalor.com/mobile.php", UriKind.Absolute);
            string datasent = string.Format("name={0}&score={1}&pi={2}&stz=offline&type=new", UserNameBox.Text, ScoreRun.Text, piTotal.ToString(CultureInfo.InvariantCulture));

            wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            wc.UploadStringAsync(address, datasent);

            wc.UploadStringCompleted += (s, ee) =>
            {
                UpdateHighResultsListWithSelection(HighResultsGrid, UserNameBox.Text, ScoreRun.Text);
            };

            ResultPanel.Visibility = Visibility.Collapsed;
            HighScorePanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides both score panels and shows the continue panel.
        /// </summary>
        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            HighScorePanel.Visibility = Visibility.Collapsed;
            ResultPanel.Visibility = Visibility.Collapsed;
            ContinuePanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Starts a new game and requests the best result from the server.
        /// </summary>
        private void PlayButton_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            init();
            ShowHighResult();
        }

        /// <summary>
        /// Removes everything from the play canvas except a Grid named pathNewRect, clears the
        /// totals and round count, and draws a new circle and square.
        /// </summary>
        private void init()
        {
            List<UIElement> lst = new List<UIElement>();
            foreach (UIElement o in PlayCanvas.Children)
            {
                Grid grid = o as Grid;
                if (grid == null || grid.Name != "pathNewRect")
                {
                    lst.Add(o);
                }
            }

            foreach (UIElement o in lst)
            {
                PlayCanvas.Children.Remove(o);
            }

            piTotal = 0;
            scoreTotal = 0;
            hits = 0;

            AttemptsText.Text = "TIMES LEFT: " + (5 - hits).ToString();

            DrawCircle();
            DrawSquare();

            // Collapsing the continue panel is queued on the dispatcher, so it runs after the
            // current event has been handled.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ContinuePanel.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Posts a request for the best result; the reply goes to ShowHighResultCallback.
        /// </summary>
        private static void ShowHighResult()
        {
            WebClient wc = new WebClient();

            Uri address = new Uri("http://games1.bravalor.com/mobile2.php?type=best", UriKind.Absolute);
            string datasent = "type=best";

            wc.UploadStringCompleted += ShowHighResultCallback;

            wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            wc.UploadStringAsync(address, datasent);
        }

        /// <summary>
        /// Colors the row whose index equals curNum red and gives every other row the grid's own
        /// foreground; because rows are reused while scrolling, the else branch resets a reused row
        /// that was red.
        /// </summary>
        private void HighResultList_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (e.Row.GetIndex() == curNum)
            {
                e.Row.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                e.Row.Foreground = ((DataGrid)sender).Foreground;
            }
        }

        /// <summary>
        /// Expects the sender to be a Grid whose first child is a Path; hovering draws a white
        /// outline of thickness 2, and Path_MouseLeave removes the stroke.
        /// </summary>
        private void Path_MouseEnter(object sender, MouseEventArgs e)
        {
            Grid parent = sender as Grid;
            System.Windows.Shapes.Path shape = parent.Children[0] as System.Windows.Shapes.Path;
            shape.Stroke = new SolidColorBrush(Colors.White);
            shape.StrokeThickness = 2;
        }

        private void Path_MouseLeave(object sender, MouseEventArgs e)
        {
            Grid parent = sender as Grid;
            System.Windows.Shapes.Path shape = parent.Children[0] as System.Windows.Shapes.Path;
            shape.Stroke = null;
        }

        /// <summary>
        /// Opens the high-score panel and binds it to a collection that fills when the server
        /// replies.
        /// </summary>
        private void HighResultButton_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            ContinuePanel.Visibility = Visibility.Collapsed;
            ResultPanel.Visibility = Visibility.Collapsed;
            HighScorePanel.Visibility = Visibility.Visible;

            HighResultsGrid.ItemsSource = UpdateHighResultsList();
        }

        /// <summary>
        /// Navigates the hosting browser window to another page.
        /// </summary>
        private void MoreGamesButton_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            HtmlPage.Window.Navigate(new System.Uri("http://games1.bravalor.com/newindex.php", System.UriKind.Absolute));
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            HomeScreen.Visibility = Visibility.Collapsed;
            PlayCanvas.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns to the home screen and resets the game; Handled keeps the click from bubbling to
        /// parent handlers.
        /// </summary>
        private void HomeCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Releases any capture left by a drag in progress.
            PlayCanvas.ReleaseMouseCapture();

            PlayCanvas.Visibility = Visibility.Collapsed;
            HomeScreen.Visibility = Visibility.Visible;

            init();

            e.Handled = true;
        }

        /// <summary>
        /// Toggles sound, updates the icons and saves the choice so the constructor restores it on
        /// the next run.
        /// </summary>
        private void Mute_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mute = !mute;

            if (mute == true)
            {
                MuteIcon.Visibility = Visibility.Collapsed;
                UnmuteIcon.Visibility = Visibility.Collapsed;
            }
            else
            {
                MuteIcon.Visibility = Visibility.Visible;
                UnmuteIcon.Visibility = Visibility.Visible;
            }

            IsolatedStorageSettings.ApplicationSettings["mute"] = mute;

            e.Handled = true;
        }

        /// <summary>
        /// Index of the row that LoadingRow colors red; set by UpdateHighResultsListWithSelection.
        /// </summary>
        int curNum;
        /// <summary>
        /// Nullable because it is read back from settings as bool?; only true mutes, so null lets
        /// sound play.
        /// </summary>
        bool? mute;
        /// <summary>
        /// Sum of the per-round pi estimates; after round five it holds the pi derived from the
        /// average score.
        /// </summary>
        double piTotal;

        /// <summary>
        /// Does nothing when muted; otherwise loads fn from the application's resources on the
        /// dispatcher and plays it from offset ts.
        /// </summary>
        private void PlaySound(string fn, TimeSpan ts)
        {
            if (mute == true)
            {
                return;
            }

            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                string file_name = String.Format("/Squaring the Circle;component/{0}", fn);
                StreamResourceInfo r = Application.GetResourceStream(new Uri(file_name, UriKind.Relative));

                MediaElement me = new MediaElement();

                // A MediaElement plays only while it is in the visual tree, so it is added to
                // RootGrid once the media opens and removed when playback ends.
                me.MediaOpened += delegate(object sender, RoutedEventArgs args)
                {
                    me.MediaEnded += (s, a) =>
                    {
                        this.RootGrid.Children.Remove(me);
                        me = null;
                    };

                    me.Position = ts;
                    this.RootGrid.Children.Add(me);
                    me.Play();
                };
                me.SetSource(r.Stream);
            }));
        }

        /// <summary>
        /// Sum of the round scores; averaged over five at the end of a game.
        /// </summary>
        double scoreTotal = 0;

        /// <summary>
        /// Scores a pi estimate from 0 to 1e9 by the square of its closeness to π: π gives 1e9,
        /// 1.5π or 0.5π give 2.5e8, and 0 or 2π give 0.
        /// </summary>
        private double Angle2Sqr(double a)
        {
            double absOfDelta = Math.Abs(a - Math.PI);
            double percentOfDelta = 1.0 - absOfDelta / Math.PI;

            return 1.0E9 * (percentOfDelta * percentOfDelta);
        }

        /// <summary>
        /// Inverse of Angle2Sqr: recovers the distance from π from a score and adds it to π or
        /// subtracts it according to lo_hi; a score of 2.5e8 gives 1.5π when lo_hi is true and 0.5π
        /// otherwise.
        /// </summary>
        private double Sqr2Angle(double sqr, bool lo_hi)
        {
            double tmp;

            tmp = (1.0 - Math.Sqrt(sqr / 1.0E9)) * Math.PI;

            if (lo_hi == true)
            {
                return Math.PI + tmp;
            }
            else
            {
                return Math.PI - tmp;
            }
        }

        /// <summary>
        /// Result is read only when Error is null, because reading it after a failed request
        /// throws.
        /// </summary>
        static void ShowHighResultCallback(Object s, UploadStringCompletedEventArgs ee)
        {
            if (ee.Error != null)
            {
                return;
            }

            String result = ee.Result;
        }
    }
}
