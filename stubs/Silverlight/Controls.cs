// Stand-in for Silverlight's runtime: its controls, shapes, media, animation and input. No layout and no drawing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            // An element that already has a parent is moved here without complaint, whereas
            // Silverlight refuses to add an element that is already the child of another.
            item.Parent = owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; }
    }

    public class Grid : Panel
    {
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty(0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty(0.0);

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }
    }

    public class Control : FrameworkElement
    {
        public Brush Foreground { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set { content = value; (value as UIElement)?.Parent = this; }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class Button : ButtonBase
    {
    }

    public class TextBox : Control
    {
        public string Text { get; set; }
    }

    [ContentProperty("Inlines")]
    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }

        public List<Inline> Inlines { get; } = new List<Inline>();

        public Brush Foreground { get; set; }

        public FontFamily FontFamily { get; set; }

        public Thickness Padding { get; set; }
    }

    /// <summary>Plays no sound: SetSource opens the media and Play ends it, each through the queue.</summary>
    public class MediaElement : FrameworkElement
    {
        public TimeSpan Position { get; set; }

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;

        public void SetSource(Stream stream)
        {
            Dispatcher.BeginInvoke(() => MediaOpened?.Invoke(this, new RoutedEventArgs()));
        }

        public void Play()
        {
            Dispatcher.BeginInvoke(() => MediaEnded?.Invoke(this, new RoutedEventArgs()));
        }
    }

    public class DataGridColumn
    {
        public object Header { get; set; }
    }

    public class DataGridRow : Control
    {
        private readonly int index;

        internal DataGridRow(object item, int index)
        {
            DataContext = item;
            this.index = index;
        }

        public int GetIndex()
        {
            return index;
        }
    }

    public class DataGridRowEventArgs : EventArgs
    {
        internal DataGridRowEventArgs(DataGridRow row)
        {
            Row = row;
        }

        public DataGridRow Row { get; }
    }

    /// <summary>Makes a column for each property of the item type and a row for each item, also for items added later.</summary>
    public class DataGrid : Control
    {
        private IEnumerable itemsSource;

        public bool AutoGenerateColumns { get; set; } = true;

        public List<DataGridColumn> Columns { get; } = new List<DataGridColumn>();

        public event EventHandler<DataGridRowEventArgs> LoadingRow;

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                (itemsSource as INotifyCollectionChanged)?.CollectionChanged -= Items_CollectionChanged;
                itemsSource = value;
                // A null ItemsSource throws here on GetType or Cast, whereas Silverlight's
                // DataGrid takes null as clearing its items.
                if (AutoGenerateColumns)
                {
                    Columns.Clear();
                    Columns.AddRange(value.GetType().GetInterface("IEnumerable`1").GetGenericArguments()[0].GetProperties().Select(p => new DataGridColumn { Header = p.Name }));
                }
                // LoadingRow is raised at once for every item. Silverlight's DataGrid raises it
                // only as a row is prepared for display, so only for rows in view, and again when
                // a row is reused.
                LoadRows(value.Cast<object>().ToList(), 0);
                (value as INotifyCollectionChanged)?.CollectionChanged += Items_CollectionChanged;
            }
        }

        /// <summary>
        /// Does nothing, unlike Silverlight's DataGrid, which scrolls so that the item's row and
        /// the column are shown.
        /// </summary>
        public void ScrollIntoView(object item, DataGridColumn column)
        {
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                LoadRows(e.NewItems, e.NewStartingIndex);
            }
        }

        private void LoadRows(IList items, int firstIndex)
        {
            for (int i = 0; i < items.Count; i++)
            {
                LoadingRow?.Invoke(this, new DataGridRowEventArgs(new DataGridRow(items[i], firstIndex + i)));
            }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>The plug-in's part: a click, which reaches only a button that is shown.</summary>
        public void RaiseClick()
        {
            if (IsReachable())
            {
                Click?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}

namespace System.Windows.Documents
{
    public class Inline : DependencyObject
    {
    }

    public class Run : Inline
    {
        public string Text { get; set; }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public PenLineCap StrokeStartLineCap { get; set; }

        public PenLineCap StrokeEndLineCap { get; set; }

        public PenLineJoin StrokeLineJoin { get; set; }
    }

    public class Path : Shape
    {
        public Geometry Data { get; set; }
    }

    public class Ellipse : Shape
    {
    }

    public class Rectangle : Shape
    {
    }
}

namespace System.Windows.Media
{
    public record struct Color(byte A, byte R, byte G, byte B);

    public static class Colors
    {
        public static Color White => new Color(255, 255, 255, 255);
        public static Color Red => new Color(255, 255, 0, 0);
        public static Color Yellow => new Color(255, 255, 255, 0);
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; }
    }

    public class Transform : DependencyObject
    {
    }

    public class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;

        public double ScaleY { get; set; } = 1;
    }

    public class Geometry : DependencyObject
    {
    }

    [ContentProperty("Figures")]
    public class PathGeometry : Geometry
    {
        public List<PathFigure> Figures { get; } = new List<PathFigure>();
    }

    [ContentProperty("Segments")]
    public class PathFigure : DependencyObject
    {
        public Point StartPoint { get; set; }

        public List<PathSegment> Segments { get; } = new List<PathSegment>();
    }

    public class PathSegment : DependencyObject
    {
    }

    public class LineSegment : PathSegment
    {
        public Point Point { get; set; }
    }

    public class ArcSegment : PathSegment
    {
        public Point Point { get; set; }

        public Size Size { get; set; }
    }

    public enum PenLineCap
    {
        Flat,
        Square,
        Round,
        Triangle
    }

    public enum PenLineJoin
    {
        Miter,
        Bevel,
        Round
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        internal DependencyObject Target;
        internal PropertyPath TargetProperty;

        public TimeSpan? Duration { get; set; }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }
    }

    /// <summary>Completes through the queue after its Duration (its children's when unset, one frame at least): each animation's target gets its To.</summary>
    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        private static readonly TimeSpan Frame = TimeSpan.FromSeconds(1.0 / 60);

        public List<Timeline> Children { get; } = new List<Timeline>();

        public event EventHandler Completed;

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.Target = target;
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.TargetProperty = path;
        }

        public void Begin()
        {
            // An unset Duration counts as zero here, which gives one frame, whereas an animation's
            // automatic duration in Silverlight is one second.
            TimeSpan duration = Duration ?? Children.Select(c => c.Duration ?? TimeSpan.Zero).DefaultIfEmpty().Max();
            Dispatcher.Post(duration > Frame ? duration : Frame, () =>
            {
                foreach (DoubleAnimation animation in Children.OfType<DoubleAnimation>())
                {
                    // From is ignored and no in-between values are set. Each target gets To once
                    // as a plain local value, even when To is null. Silverlight steps the value
                    // through the animation and then holds the end value above the local one.
                    animation.Target.SetValue(animation.TargetProperty.Property, animation.To);
                }
                Completed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}

namespace System.Windows.Input
{
    public enum MouseEvent
    {
        LeftButtonDown,
        LeftButtonUp,
        Move,
        Enter,
        Leave
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point position;

        internal MouseEventArgs(Point position)
        {
            this.position = position;
        }

        public bool Handled { get; set; }

        /// <summary>The point relative to the element: less its and its parents' Canvas.Left and Canvas.Top.</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            Point point = position;
            for (UIElement element = relativeTo; element != null; element = element.Parent)
            {
                point.X -= (double)element.GetValue(Controls.Canvas.LeftProperty);
                point.Y -= (double)element.GetValue(Controls.Canvas.TopProperty);
            }
            return point;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs(Point position) : base(position)
        {
        }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}
