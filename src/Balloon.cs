/*
 * Draws a speech balloon around a text block: a rectangle sized to the text plus its padding, with
 * a pointed tail on its left edge. InitializeComponent binds the named path segments and the text,
 * then Update reshapes the outline once at construction and again after every layout pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Squaring_the_Circle
{
    public class Balloon : UserControl
    {
        internal Grid RootGrid;
        internal LineSegment TopSegment;
        internal LineSegment RightSegment;
        internal LineSegment BottomSegment;
        internal LineSegment LeftSegment;
        internal LineSegment TailTipSegment;
        internal LineSegment TailBaseSegment;
        internal LineSegment ClosingSegment;
        internal TextBlock MessageText;
        private bool _contentLoaded;

        public Balloon()
        {
            InitializeComponent();

            Update();
            this.LayoutUpdated += new EventHandler(Balloon_LayoutUpdated);
        }
        /// <summary>
        /// Initializes the component.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            // Load the component
            System.Windows.Application.LoadComponent(this, new System.Uri("/Squaring the Circle;component/Balloon.xaml", System.UriKind.Relative));

            // Find the named elements.
            this.RootGrid = ((Grid)(this.FindName("TheGrid")));
            this.TopSegment = ((LineSegment)(this.FindName("LineSegment1")));
            this.RightSegment = ((LineSegment)(this.FindName("LineSegment2")));
            this.BottomSegment = ((LineSegment)(this.FindName("LineSegment3")));
            this.LeftSegment = ((LineSegment)(this.FindName("LineSegment4")));
            this.TailTipSegment = ((LineSegment)(this.FindName("LineSegment5")));
            this.TailBaseSegment = ((LineSegment)(this.FindName("LineSegment6")));
            this.ClosingSegment = ((LineSegment)(this.FindName("LineSegment7")));
            this.MessageText = ((TextBlock)(this.FindName("TheText")));
        }
        private void Balloon_LayoutUpdated(object sender, EventArgs e)
        {
            Update();
        }
        private void PlayNow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Update();
        }
        /// <summary>
        /// Adds the text's padding to its measured size, then moves each segment's end point in
        /// turn around the outline: along the top, down the right side, back along the bottom, up
        /// the left side to y=25, out to the tail tip at (-20,20), in again at y=15 and up to
        /// (0,0). With a 100 by 30 text and padding 5 all round, the box is 110 by 40.
        /// </summary>
        public void Update()
        {
            double width = this.MessageText.ActualWidth + this.MessageText.Padding.Left + this.MessageText.Padding.Right;
            double height = this.MessageText.ActualHeight + this.MessageText.Padding.Top + this.MessageText.Padding.Bottom;
            this.TopSegment.Point = new Point(width, 0);
            this.RightSegment.Point = new Point(width, height);
            this.BottomSegment.Point = new Point(0, height);
            this.LeftSegment.Point = new Point(0, 25);
            this.TailTipSegment.Point = new Point(-20, 20);
            this.TailBaseSegment.Point = new Point(0, 15);
            this.ClosingSegment.Point = new Point(0, 0);
        }
        private void HighScores_Click(object sender, RoutedEventArgs e)
        {

        }
        private void StartPlayButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
