/*
 * Fills the window's plan card with fixed sample values: a one-year plan with a limited offer, its
 * old price and a countdown starting at 23:59:59.
 */
using System.Windows;
using TelleTia;

namespace TelleTiaExample
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
            this.Plan.PanelWidth = 200;
            this.Plan.PlanDescription = "One year";
            this.Plan.OfferLimitedLabel = "Offer ends in";
            this.Plan.SetOffer("$19.99", "-50%", "$39.99", "year.offer", "23:59:59", true,
                BubbleStyle.BouncingBubble, new Thickness(0, -25, 0, 0));
        }
    }
}
