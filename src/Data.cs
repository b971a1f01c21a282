/*
 * Holds one row of a score table as five string properties (place, name, score, pi and time), each
 * a plain get and set over its own private field, with no checking or conversion.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Squaring_the_Circle
{
    /// <summary>
    /// This class stores one score row
    /// </summary>
    public class Data
    {
        // Data for the score
        private string place;
        private string name;
        private string score;
        private string pi;
        private string timeTaken;
        public Data()
        {
        }
        public string Place
        {
            get { return place; }
            set { place = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Score is kept as a string, so any ordering done on it compares characters, not numeric
        /// values.
        /// </summary>
        public string Score
        {
            get { return score; }
            set { score = value; }
        }
        public string Pi
        {
            get { return pi; }
            set { pi = value; }
        }
        public string Time
        {
            get { return timeTaken; }
            set { timeTaken = value; }
        }
    }
}
