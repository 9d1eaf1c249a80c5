using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TelleTia
{
    /// <summary>
    /// Clase para la definición de un elemento del plan
    /// </summary>
    public partial class AlreniaPlanItem : UserControl
    {
        /// <summary>
        /// Asociar una oferta al plan
        /// </summary>
        /// <param name="offerPrice">Precio de la oferta</param>
        /// <param name="offerDiscount">Etiqueta del descuento</param>
        /// <param name="planPrice">Precio original</param>
        /// <param name="offerProductId">ID de producto de la oferta</param>
        /// <param name="remainingTime">Tiempo restante si la oferta es temporal</param>
        /// <param name="isLimited">Si la oferta es temporal</param>
        public void SetOffer(string offerPrice, string offerDiscount, string planPrice, string offerProductId, string remainingTime, bool isLimited)
        {
            this.HasOffer = true;
            this.OfferIsLimited = isLimited;

            // The PlanPrice setter writes the buy button's price, so the button now shows the
            // offer price and the original price moves to the struck-through bubble text.
            this.PlanPrice = offerPrice;
            this.OfferProductId = offerProductId;
            this.OfferDiscount.Text = offerDiscount;
            this.OfferOldPrice.Text = planPrice;

            if (isLimited)
            {
                this.OfferTimeLeft.Text = remainingTime;
                this.LimitedOfferText.Visibility = Visibility.Visible;
            }
            else
            {
                this.OfferTimeLeft.Text = "";
                // Hidden still reserves the row's space in the card, unlike Collapsed.
                this.LimitedOfferText.Visibility = Visibility.Hidden;
            }

            this.bubbleAndContent.Visibility = Visibility.Visible;

            // The storyboard is started with the bubble as its target root, so it animates the
            // bubble's TranslateTransform.Y from 0 to -6 and back, 0.5 s each way, until stopped.
            sb = this.FindResource("yBumpingTopAnim") as Storyboard;
            sb.Begin(this.bubbleAndContent, true);
        }

        /// <summary>
        /// Eliminar la oferta del plan
        /// </summary>
        public void UnsetOffer()
        {
            // Only HasOffer is cleared here; HasSpecial, OfferIsLimited, the texts and the button
            // price keep their values.
            this.HasOffer = false;
            this.bubbleAndContent.Visibility = Visibility.Hidden;
            this.LimitedOfferText.Visibility = Visibility.Hidden;
            this.SpecialOfferText.Visibility = Visibility.Hidden;

            StopBouncingBox();
        }

        /// <summary>
        /// Asociar una oferta al producto actual
        /// </summary>
        /// <param name="offerName">Nombre de la oferta</param>
        /// <param name="discount">Etiqueta del descuento</param>
        /// <param name="price">Precio de la oferta</param>
        /// <param name="productId">ID de producto de la oferta</param>
        /// <param name="parentPrice">Precio original</param>
        public void SetSpecial(string offerName, string discount, string price, string productId, string parentPrice)
        {
            this.OfferOldPrice.Text = parentPrice;
            this.OfferDiscount.Text = discount;
            // Written directly to the button text, as PlanPrice does, without changing HasOffer.
            this.BuyButtonPrice.Text = price;
            this.SpecialLabel.Text = offerName;
            this.SpecialProductId = productId;

            this.bubbleAndContent.Visibility = Visibility.Visible;
            this.LimitedOfferText.Visibility = Visibility.Hidden;
            this.SpecialOfferText.Visibility = Visibility.Visible;

            sb = this.FindResource("yBumpingTopAnim") as Storyboard;
            sb.Begin(this.bubbleAndContent, true);

            this.HasSpecial = true;
        }
    }
}
