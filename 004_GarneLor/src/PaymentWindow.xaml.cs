/*
 * Builds one plan card for each plan passed in, gives a card an offer when its plan has one that
 * is still valid, and sends the buyer to a checkout page for the card's product. The countdown
 * text comes from MainWindow's static minutes and seconds. The cards are kept in a list so later
 * countdown values can be pushed to the limited ones.
 */
using System.Collections.Generic;
using System.Windows;
using GarneLor.Properties;
using GarneLor.Util;
using TelleTia;

namespace GarneLor
{
    /// <summary>
    /// The plans to buy, one plan card each; a limited offer counts down with MainWindow's offer
    /// timer. Buying opens the plan's checkout page in the browser.
    /// </summary>
    public partial class PaymentWindow : Window
    {
        private const string CheckoutUrl = "http://api.vendor.example/api.showcases/windowsb2c/checkout/";

        private readonly List<AlreniaPlanItem> items = new List<AlreniaPlanItem>();

        public PaymentWindow(List<WebCommunicator.Plan> plans)
        {
            InitializeComponent();
            // Formats the shared countdown, for example 5 minutes and 7 seconds as "05:07"; time
            // counts as left unless both values are zero.
            string remainingTime = MainWindow.minutesForOffer.ToString("00") + ":" + MainWindow.secondsForOffer.ToString("00");
            bool offerTimeLeft = MainWindow.minutesForOffer > 0 || MainWindow.secondsForOffer > 0;
            foreach (WebCommunicator.Plan plan in plans)
            {
                AlreniaPlanItem item = new AlreniaPlanItem
                {
                    PlanPrice = plan.Price,
                    PlanDescription = plan.PlanType == "subscription" ? "Subscription" : "One-time payment",
                    ProductId = plan.ProductID,
                    AnalyticsKey = plan.InternalName,
                    OfferLimitedLabel = "Offer ends in",
                    PanelWidth = 200,
                    Margin = new Thickness(12, 30, 12, 0)
                };
                // A null or empty OfferDuration makes the offer unlimited, so it is shown whatever
                // the countdown says.
                bool limited = !string.IsNullOrEmpty(plan.OfferInfo.OfferDuration);
                // A limited offer whose time has run out is not shown.
                if (plan.Offer && (!limited || offerTimeLeft))
                {
                    item.SetOffer(plan.OfferInfo.OfferPrice, plan.OfferInfo.OfferDiscount, plan.Price, plan.OfferInfo.OfferProductId,
                        remainingTime, limited, BubbleStyle.BouncingBubble, new Thickness(0, -25, 0, 0));
                }
                // item is declared inside the loop, so each card's handler buys its own plan.
                item.BuyButtonClick = (sender, e) => Buy(item);
                items.Add(item);
                PlansPanel.Children.Add(item);
            }
        }

        /// <summary>
        /// Shows the offer's remaining time, "mm:ss", on every limited offer.
        /// </summary>
        public void ActualizeDisponibleText(string time)
        {
            foreach (AlreniaPlanItem item in items)
            {
                if (item.HasOffer && item.OfferIsLimited)
                    item.UpdateOfferRemainingTime(time);
            }
        }

        private void Buy(AlreniaPlanItem item)
        {
            TelriRia.StartedPayment(item.AnalyticsKey);
            // A card with an offer is bought under the offer's product id, otherwise under the
            // plan's own id.
            string productId = item.HasOffer ? item.OfferProductId : item.ProductId;
            ExternalBrowserOpener.Navigate(this, CheckoutUrl + "?idUser=" + Settings.Default.UserID + "&productId=" + productId, true);
            // Recorded on MainWindow's static flag just before this window closes.
            MainWindow.clickOnCheckout = true;
            Close();
        }
    }
}
