/*
 * Code-behind for a purchase plan tile. Write-only properties forward price, description, labels
 * and styling to named XAML elements, while the public methods switch the tile between a plain
 * state, a discounted offer (SetOffer and UnsetOffer) and a named special (SetSpecial). HasOffer,
 * HasSpecial and OfferIsLimited record which state was last applied, and the product id properties
 * hold the matching ids. In the BouncingBubble style the bubble runs the "yBumpingTopAnim"
 * storyboard, which is kept in sb so that StopBouncingBox can halt it.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TelleTia
{
    /// <summary>
    /// Interaction logic for AlreniaPlanItem.xaml
    /// </summary>
    public partial class AlreniaPlanItem : UserControl
    {
        /// <summary>
        /// Each assignment adds another Click handler and nothing here removes one, so setting it
        /// twice makes one click run both handlers.
        /// </summary>
        public RoutedEventHandler BuyButtonClick { set { this.BuyButton.Click += value; } }
        public string PlanPrice { set { this.BuyButtonPrice.Text = value; } }
        public string PlanDescription { set { this.BuyButtonPlanDescription.Text = value; } }
        public Style BuyButtonStyle { set { this.BuyButton.Style = value; } }
        public bool HasSpecial { get; private set; }
        public bool HasOffer { get; private set; }
        public bool OfferIsLimited { get; private set; }

        /// <summary>
        /// One text is shared by the offer's and the special's limited labels.
        /// </summary>
        public string OfferLimitedLabel 
        { set
            {
                this.OfferLimited.Text = value;
                this.SpecialLimited.Text = value;
            }
        }

        public Visibility SuperLabelVisibility { set { this.SuperLabel.Visibility = value; } }
        public string SuperLabelText { set { this.SuperLabel.Text = value; } }
        public Visibility SubLabelVisibility { set { this.SubLabel.Visibility = value; } }
        public string SubLabelText { set { this.SubLabel.Text = value; } }
        public int PanelWidth { set { this.Panel.Width = value; } }
        public string ProductId { get; set; }
        public string OfferProductId { get; set; }
        public string SpecialProductId { get; set; }
        public string AnalyticsKey { get; set; }
        /// <summary>
        /// Storyboard last started by SetOffer or SetSpecial; it stays null until one of them runs
        /// with the BouncingBubble style.
        /// </summary>
        private Storyboard sb { get; set; }

        public AlreniaPlanItem()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, which creates BubbleViewBox.
            this.SetDefaultBubbleMargin();
        }

        /// <summary>
        /// Shows offerPrice on the buy button and moves planPrice to OfferOldPrice. The countdown
        /// and its label appear only when isLimited. The bubble is shown and starts bouncing only
        /// for BouncingBubble, where bubbleMargin replaces the default margin.
        /// </summary>
        public void SetOffer(string offerPrice, string offerDiscount, string planPrice, string offerProductId, string remainingTime, bool isLimited, BubbleStyle bubbleStyle, Thickness bubbleMargin)
        {
            this.HasOffer = true;
            this.OfferIsLimited = isLimited;
            this.PlanPrice = offerPrice;
            this.OfferProductId = offerProductId;
            this.OfferDiscount.Text = offerDiscount;
            this.OfferOldPrice.Text = planPrice;
            
            if (isLimited)
            {
                this.OfferTimeLeft.Text = remainingTime;
                this.LimitedOfferText.Visibility = Visibility.Visible;

                if (bubbleStyle == BubbleStyle.FixedRoundBubble)
                {
                    // With the fixed round bubble, the limited-offer text is pushed 50 down.
                    this.LimitedOfferText.Margin = new Thickness(0, 50, 0, 0);
                }
            }
            else
            {
                this.OfferTimeLeft.Text = "";
                this.LimitedOfferText.Visibility = Visibility.Hidden;
            }

            if (bubbleStyle == BubbleStyle.BouncingBubble)
            {
                this.BubbleViewBox.Visibility = Visibility.Visible;
                this.BubbleViewBox.Margin = bubbleMargin;
                this.bubbleAndContent.Visibility = Visibility.Visible;
                this.sb = this.FindResource("yBumpingTopAnim") as Storyboard;
                // Beginning with isControllable true lets sb.Stop on bubbleAndContent in
                // StopBouncingBox act on it; FindResource throws if the resource is missing.
                this.sb.Begin(this.bubbleAndContent, true);
            }
            else
            {
                this.BubbleViewBox.Visibility = Visibility.Hidden;
            }
        }

        public void UnsetOffer(BubbleStyle bubbleStyle)
        {
            // Resets only the flag, the bubble content, both offer texts and the animation;
            // OfferIsLimited, OfferProductId and the price texts keep their last values.
            this.HasOffer = false;
            this.bubbleAndContent.Visibility = Visibility.Hidden;
            this.LimitedOfferText.Visibility = Visibility.Hidden;
            this.SpecialOfferText.Visibility = Visibility.Hidden;
            this.StopBouncingBox();
        }

        public void SetSpecial(string offerName, string discount, string price, string productId, string parentPrice, string analyticsKey, BubbleStyle bubbleStyle)
        {
            // Writes the price text directly and stores productId as SpecialProductId. HasOffer is
            // left unchanged, and HasSpecial is set only after the display has been updated.
            this.OfferOldPrice.Text = parentPrice;
            this.OfferDiscount.Text = discount;
            this.BuyButtonPrice.Text = price;
            this.SpecialLabel.Text = offerName;
            this.SpecialProductId = productId;
            this.AnalyticsKey = analyticsKey;

            if (bubbleStyle == BubbleStyle.BouncingBubble)
            {
                this.BubbleViewBox.Visibility = Visibility.Visible;
                this.bubbleAndContent.Visibility = Visibility.Visible;
                this.LimitedOfferText.Visibility = Visibility.Hidden;
                this.SpecialOfferText.Visibility = Visibility.Visible;
                this.sb = this.FindResource("yBumpingTopAnim") as Storyboard;
                this.sb.Begin(this.bubbleAndContent, true);
            }
            else
            {
                this.BubbleViewBox.Visibility = Visibility.Hidden;
            }

            this.HasSpecial = true;
        }

        public void UpdateOfferRemainingTime(string time)
        {
            this.OfferTimeLeft.Text = time;
        }

        public void StopBouncingBox()
        {
            // sb is null until a bouncing bubble has been started, so calling this earlier does
            // nothing.
            if (this.sb != null)
            {
                this.sb.Stop(this.bubbleAndContent);
            }
        }

        private void SetDefaultBubbleMargin()
        {
            // A negative top margin lifts the box 25 above its slot; a BouncingBubble call to
            // SetOffer replaces it with its own margin.
            this.BubbleViewBox.Margin = new Thickness(0, -25, 0, 0);
        }
    }
}
