/*
 * Shows a speech-bubble message on a Canvas beside a target element and keeps it there as layout
 * changes. Dependency properties choose the target, the side the bubble sits on, the gap, an
 * optional width-to-height ratio and the background, while the font and text properties forward
 * straight to the inner text block. Each container layout pass and each bubble resize runs
 * RecalculatePlacement, which sets the bubble's canvas position and shows the arrow that faces the
 * target. The ratio is applied by SizeToProportion, which runs from the Loaded handler only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelleTia
{
    /// <summary>
    /// Interaction logic for AlreniaBubbleView.xaml
    /// </summary>
    public partial class AlreniaBubbleView : UserControl
    {
        /// <summary>
        /// Element the bubble is placed beside; while it is null RecalculatePlacement returns at
        /// once and the bubble stays where it was.
        /// </summary>
        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register("PlacementTarget", typeof(FrameworkElement), typeof(AlreniaBubbleView),
            new UIPropertyMetadata(null, OnPlacementChanged));

        /// <summary>
        /// Registered as "VerticalPlacement"; AffectsArrange makes a change start a layout pass,
        /// which raises LayoutUpdated and so repositions the bubble. The validation callback
        /// rejects Stretch, so only Top, Center and Bottom can be stored.
        /// </summary>
        public static readonly DependencyProperty VerticalPlacementTargetProperty =
            DependencyProperty.Register("VerticalPlacement", typeof(VerticalAlignment), typeof(AlreniaBubbleView),
                new FrameworkPropertyMetadata(VerticalAlignment.Center, FrameworkPropertyMetadataOptions.AffectsArrange), ValidateVerticalAlignmentValue);

        /// <summary>
        /// Mirrors the vertical property: registered as "HorizontalPlacement", it rearranges on
        /// change and accepts only Left, Center and Right.
        /// </summary>
        public static readonly DependencyProperty HorizontalPlacementTargetProperty =
            DependencyProperty.Register("HorizontalPlacement", typeof(HorizontalAlignment), typeof(AlreniaBubbleView),
                new FrameworkPropertyMetadata(HorizontalAlignment.Center, FrameworkPropertyMetadataOptions.AffectsArrange), ValidateHorizontalAlignmentValue);

        /// <summary>
        /// Gap in layout units between the target's edge and the bubble. The default is written
        /// 5.0f because a dependency property's default must be exactly its registered type, and a
        /// double literal would make Register throw.
        /// </summary>
        public static readonly DependencyProperty MarginPlacementProperty =
            DependencyProperty.Register("MarginPlacement", typeof(float), typeof(AlreniaBubbleView),
            new PropertyMetadata(5.0f, OnMarginPlacementChanged));

        /// <summary>
        /// Wanted width-to-height ratio for the message; null, the default, makes SizeToProportion
        /// return without resizing.
        /// </summary>
        public static readonly DependencyProperty ProportionProperty =
            DependencyProperty.Register("Proportion", typeof(float?), typeof(AlreniaBubbleView),
            new PropertyMetadata(null, OnProportionChanged));
        
        public static readonly DependencyProperty BubbleBackgroundProperty =
            DependencyProperty.Register("BubbleBackground", typeof(Brush), typeof(AlreniaBubbleView),
                new PropertyMetadata(null));

        public AlreniaBubbleView()
        {
            InitializeComponent();
            // LayoutUpdated is raised after every layout pass, so the bubble follows the target
            // when the target moves or resizes, not only when the bubble itself changes size.
            this.Container.LayoutUpdated += this.PlacementTarget_LayoutUpdated;
        }

        private void AlreniaBubbleView_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.SizeToProportion();
        }

        private void Bubble_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The Left, Center, Top and Bottom offsets all depend on the bubble's ActualWidth and
            // ActualHeight, so a size change needs a new position.
            this.RecalculatePlacement();
        }

        private void PlacementTarget_LayoutUpdated(object sender, EventArgs e)
        {
            this.RecalculatePlacement();
        }

        /// <summary>
        /// Picks a text width b = sqrt(w * h * Proportion), which keeps the bubble's current area
        /// w*h but gives width/height = Proportion if the text reflows into the same area. Example:
        /// w = 200, h = 50, Proportion = 2 gives a = sqrt(200 / 100) ≈ 1.414 and b = 200 / 1.414 ≈
        /// 141.4, so about a 141 by 71 box.
        /// </summary>
        private void SizeToProportion()
        {
            if(Proportion == null) return;

            var w = Bubble.ActualWidth;
            var h = Bubble.ActualHeight;
            var a = Math.Sqrt(w/(Proportion.Value*h));
            var b = w/a;
            this.InsideMessageTextBlock.Width = b;
        }

        private void RecalculatePlacement()
        {
            if (this.PlacementTarget == null)
            {
                return;
            }
            
            // Placement happens only when exactly one axis is Center, putting the bubble beside
            // one edge of the target. Corners such as Left with Top, and Center with Center, fail
            // the XOR and leave position and arrows unchanged.
            if (this.HorizontalPlacement.Equals(HorizontalAlignment.Center) ^
                this.VerticalPlacement.Equals(VerticalAlignment.Center))
            {
                var parent = VisualTreeHelper.GetParent(this.PlacementTarget) as UIElement;
                // Target's top-left corner in its parent's coordinates. These values are used
                // directly as Canvas.Left and Canvas.Top, so the bubble lines up only when its
                // canvas shares that parent's origin.
                var ofTarget = this.PlacementTarget.TranslatePoint(new Point(0, 0), parent);

                double x;
                // Example with target X = 100, target width 40, bubble width 60 and margin 5: Left
                // gives 100 - 60 - 5 = 35, Center gives 100 + 20 - 30 = 90, and Right gives 100 +
                // 40 + 5 = 145.
                switch (this.HorizontalPlacement)
                {
                    case HorizontalAlignment.Left:
                        x = ofTarget.X - this.Bubble.ActualWidth - this.MarginPlacement;
                        break;
                    case HorizontalAlignment.Center:
                        x = ofTarget.X + this.PlacementTarget.ActualWidth / 2f - this.Bubble.ActualWidth / 2f;
                        break;
                    case HorizontalAlignment.Right:
                        x = ofTarget.X + this.PlacementTarget.ActualWidth + this.MarginPlacement;
                        break;
                    default:
                        throw new ArgumentNullException(typeof(AlreniaBubbleView).Name +
                                " incorrect HorizontalAlignment");
                }
            
                double y;
                // Vertical counterpart: Top puts the bubble's bottom edge MarginPlacement above
                // the target, Bottom puts its top edge that far below, and Center lines up the two
                // midlines.
                switch (this.VerticalPlacement)
                {
                    case VerticalAlignment.Top:
                        y = ofTarget.Y - Bubble.ActualHeight - this.MarginPlacement;
                        break;
                    case VerticalAlignment.Center:
                        y = ofTarget.Y + this.PlacementTarget.ActualHeight / 2f - this.Bubble.ActualHeight / 2f;
                        break;
                    case VerticalAlignment.Bottom:
                        y = ofTarget.Y + this.PlacementTarget.ActualHeight + this.MarginPlacement;
                        break;
                    default:
                        throw new ArgumentNullException(typeof(AlreniaBubbleView).Name +
                                " incorrect VerticalAlignment");
                }


                Canvas.SetLeft(this.Bubble, x);
                Canvas.SetTop(this.Bubble, y);

                // The visible arrow points back at the target, so a bubble to the right shows its
                // left arrow. On the axis set to Center, both arrows of that axis are hidden.
                this.LeftArrow.Visibility = this.HorizontalPlacement.Equals(HorizontalAlignment.Right)
                    ? Visibility.Visible
                    : Visibility.Hidden;
                
                this.RightArrow.Visibility = this.HorizontalPlacement.Equals(HorizontalAlignment.Left)
                    ? Visibility.Visible
                    : Visibility.Hidden;

                this.TopArrow.Visibility = this.VerticalPlacement.Equals(VerticalAlignment.Bottom)
                    ? Visibility.Visible
                    : Visibility.Hidden;

                this.BottomArrow.Visibility = this.VerticalPlacement.Equals(VerticalAlignment.Top)
                    ? Visibility.Visible
                    : Visibility.Hidden;
                
            }
        }

        public FrameworkElement PlacementTarget
        {
            set { this.SetValue(PlacementTargetProperty, value); }
            get { return (FrameworkElement) this.GetValue(PlacementTargetProperty); }
        }

        private static void OnPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
            
        public VerticalAlignment VerticalPlacement
        {
            set { this.SetValue(VerticalPlacementTargetProperty, value); }
            get { return (VerticalAlignment)this.GetValue(VerticalPlacementTargetProperty); }
        }

        /// <summary>
        /// Validation callback given to Register; returning false makes SetValue throw, so Stretch
        /// is never stored.
        /// </summary>
        internal static bool ValidateVerticalAlignmentValue(object value)
        {
            var verticalAlignment = (VerticalAlignment) value;
            switch (verticalAlignment)
            {
                case VerticalAlignment.Bottom:
                case VerticalAlignment.Center:
                case VerticalAlignment.Top:
                    return true;
                default:
                    return false;
            }
        }   

        public HorizontalAlignment HorizontalPlacement
        {
            set { this.SetValue(HorizontalPlacementTargetProperty, value); }
            get { return (HorizontalAlignment) this.GetValue(HorizontalPlacementTargetProperty); }
        }

        /// <summary>
        /// Performs the same check for the horizontal axis, rejecting Stretch.
        /// </summary>
        internal static bool ValidateHorizontalAlignmentValue(object value)
        {
            var horizontalAlignment = (HorizontalAlignment) value;
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Left:
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Right:
                    return true;
                default:
                    return false;
            }
        }

        public float MarginPlacement
        {
            set { this.SetValue(MarginPlacementProperty, value); }
            get { return (float)this.GetValue(MarginPlacementProperty); }
        }

        private static void OnMarginPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public float? Proportion
        {
            set { this.SetValue(ProportionProperty, value); }
            get { return (float?)this.GetValue(ProportionProperty); }
        }

        /// <summary>
        /// Takes no action, so a new Proportion only takes effect the next time SizeToProportion
        /// runs.
        /// </summary>
        private static void OnProportionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        
        public Brush BubbleBackground
        {
            set { this.SetValue(BubbleBackgroundProperty, value); }
            get { return (Brush) this.GetValue(BubbleBackgroundProperty); }
        }

        /// <summary>
        /// Hides the inherited FontFamily. It reaches only the message text, and only through a
        /// AlreniaBubbleView reference.
        /// </summary>
        public FontFamily FontFamily
        {
            set { this.InsideMessageTextBlock.FontFamily = value; }
            get { return this.InsideMessageTextBlock.FontFamily; }
        }

        /// <summary>
        /// Like FontFamily, this hides the inherited member and sets only the message text's
        /// weight.
        /// </summary>
        public FontWeight FontWeight
        {
            set { this.InsideMessageTextBlock.FontWeight = value; }
            get { return this.InsideMessageTextBlock.FontWeight; }
        }

        /// <summary>
        /// Setting the text does not itself rerun SizeToProportion, so the width chosen at load is
        /// kept.
        /// </summary>
        public string InsideMessage
        {
            set { this.InsideMessageTextBlock.Text = value; }
            get { return this.InsideMessageTextBlock.Text; }
        }
    }
}
