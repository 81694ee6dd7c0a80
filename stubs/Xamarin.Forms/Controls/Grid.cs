// Stand-in for Xamarin.Forms, written from this project's calls: Grid (attached Row/Column/spans, definitions,
// IGridList Add overloads), AbsoluteLayout and RelativeLayout with Constraint. Positions are only stored.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    /// <summary>
    /// Grid, AbsoluteLayout and RelativeLayout place children through attached properties that the
    /// typed Children lists set as each view is added, and Constraint objects only hold their
    /// measuring functions. Grid spans are derived from the right and bottom edges of the Add call.
    /// </summary>
    public class Grid : Layout<View>
    {
        /// <summary>
        /// Row and column values are not validated here; Xamarin.Forms rejects a negative row or
        /// column and a span below 1.
        /// </summary>
        public static readonly BindableProperty RowProperty =
            BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty =
            BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnProperty =
            BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnSpanProperty =
            BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty =
            BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty =
            BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
            void AddVertical(View view);
        }

        sealed class GridChildren : ElementCollection<View>, IGridList<View>
        {
            public GridChildren(Element owner) : base(owner)
            {
            }

            public void Add(View view, int left, int top)
            {
                Add(view, left, left + 1, top, top + 1);
            }

            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumn(view, left);
                // Xamarin.Forms throws ArgumentOutOfRangeException when left or top is negative or
                // when right or bottom does not exceed left or top. Here a span is raised to 1
                // instead: left 2 and right 2 give Math.Max(1, 0), which is 1.
                SetColumnSpan(view, Math.Max(1, right - left));
                SetRow(view, top);
                SetRowSpan(view, Math.Max(1, bottom - top));
                Add(view);
            }

            // A new row below the last used one, in column 0.
            public void AddVertical(View view)
            {
                int row = 0;
                foreach (var child in this)
                    row = Math.Max(row, GetRow(child) + GetRowSpan(child));
                Add(view, 0, row);
            }
        }

        public Grid()
        {
            RowDefinitions = new RowDefinitionCollection();
            ColumnDefinitions = new ColumnDefinitionCollection();
        }

        internal override ElementCollection<View> CreateChildren()
        {
            return new GridChildren(this);
        }

        public new IGridList<View> Children
        {
            get { return (IGridList<View>)base.Children; }
        }

        public RowDefinitionCollection RowDefinitions { get; set; }
        public ColumnDefinitionCollection ColumnDefinitions { get; set; }

        public double RowSpacing
        {
            get { return (double)GetValue(RowSpacingProperty); }
            set { SetValue(RowSpacingProperty, value); }
        }

        public double ColumnSpacing
        {
            get { return (double)GetValue(ColumnSpacingProperty); }
            set { SetValue(ColumnSpacingProperty, value); }
        }

        public static int GetRow(BindableObject bindable)
        {
            return (int)bindable.GetValue(RowProperty);
        }

        public static void SetRow(BindableObject bindable, int value)
        {
            bindable.SetValue(RowProperty, value);
        }

        public static int GetRowSpan(BindableObject bindable)
        {
            return (int)bindable.GetValue(RowSpanProperty);
        }

        public static void SetRowSpan(BindableObject bindable, int value)
        {
            bindable.SetValue(RowSpanProperty, value);
        }

        public static int GetColumn(BindableObject bindable)
        {
            return (int)bindable.GetValue(ColumnProperty);
        }

        public static void SetColumn(BindableObject bindable, int value)
        {
            bindable.SetValue(ColumnProperty, value);
        }

        public static int GetColumnSpan(BindableObject bindable)
        {
            return (int)bindable.GetValue(ColumnSpanProperty);
        }

        public static void SetColumnSpan(BindableObject bindable, int value)
        {
            bindable.SetValue(ColumnSpanProperty, value);
        }
    }

    public class DefinitionCollection<T> : ObservableCollection<T> where T : BindableObject
    {
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty =
            BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

        public GridLength Height
        {
            get { return (GridLength)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty =
            BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

        public GridLength Width
        {
            get { return (GridLength)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }
    }

    /// <summary>
    /// Children is the plain list from Layout, without the Xamarin.Forms Add overloads that take
    /// bounds and flags, so bounds and flags go through SetLayoutBounds and SetLayoutFlags.
    /// </summary>
    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutBoundsProperty =
            BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty =
            BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public static double AutoSize
        {
            get { return -1; }
        }

        public static Rectangle GetLayoutBounds(BindableObject bindable)
        {
            return (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        }

        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds)
        {
            bindable.SetValue(LayoutBoundsProperty, bounds);
        }

        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable)
        {
            return (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        }

        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags)
        {
            bindable.SetValue(LayoutFlagsProperty, flags);
        }
    }

    // A constraint is kept, never solved (no layout pass).
    public sealed class Constraint
    {
        readonly Func<RelativeLayout, double> _measure;

        Constraint(Func<RelativeLayout, double> measure)
        {
            _measure = measure;
        }

        public static Constraint Constant(double size)
        {
            return new Constraint(parent => size);
        }

        public static Constraint RelativeToParent(Func<RelativeLayout, double> measure)
        {
            return new Constraint(measure);
        }
    }

    public class RelativeLayout : Layout<View>
    {
        public static readonly BindableProperty XConstraintProperty =
            BindableProperty.CreateAttached("XConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty YConstraintProperty =
            BindableProperty.CreateAttached("YConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty WidthConstraintProperty =
            BindableProperty.CreateAttached("WidthConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty HeightConstraintProperty =
            BindableProperty.CreateAttached("HeightConstraint", typeof(Constraint), typeof(RelativeLayout), null);

        public interface IRelativeList<T> : IList<T> where T : View
        {
            void Add(T view, Constraint xConstraint = null, Constraint yConstraint = null,
                Constraint widthConstraint = null, Constraint heightConstraint = null);
        }

        sealed class RelativeChildren : ElementCollection<View>, IRelativeList<View>
        {
            public RelativeChildren(Element owner) : base(owner)
            {
            }

            public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null,
                Constraint widthConstraint = null, Constraint heightConstraint = null)
            {
                SetXConstraint(view, xConstraint);
                SetYConstraint(view, yConstraint);
                SetWidthConstraint(view, widthConstraint);
                SetHeightConstraint(view, heightConstraint);
                base.Add(view);
            }
        }

        internal override ElementCollection<View> CreateChildren()
        {
            return new RelativeChildren(this);
        }

        public new IRelativeList<View> Children
        {
            get { return (IRelativeList<View>)base.Children; }
        }

        public static Constraint GetXConstraint(BindableObject bindable)
        {
            return (Constraint)bindable.GetValue(XConstraintProperty);
        }

        public static void SetXConstraint(BindableObject bindable, Constraint value)
        {
            bindable.SetValue(XConstraintProperty, value);
        }

        public static Constraint GetYConstraint(BindableObject bindable)
        {
            return (Constraint)bindable.GetValue(YConstraintProperty);
        }

        public static void SetYConstraint(BindableObject bindable, Constraint value)
        {
            bindable.SetValue(YConstraintProperty, value);
        }

        public static Constraint GetWidthConstraint(BindableObject bindable)
        {
            return (Constraint)bindable.GetValue(WidthConstraintProperty);
        }

        public static void SetWidthConstraint(BindableObject bindable, Constraint value)
        {
            bindable.SetValue(WidthConstraintProperty, value);
        }

        public static Constraint GetHeightConstraint(BindableObject bindable)
        {
            return (Constraint)bindable.GetValue(HeightConstraintProperty);
        }

        public static void SetHeightConstraint(BindableObject bindable, Constraint value)
        {
            bindable.SetValue(HeightConstraintProperty, value);
        }
    }
}
