/*
 * Plain data holders for product offers, product details and consumer reviews, which are filled
 * from parsed XML and bound to list boxes. Every field is a string, including price and rating, so
 * values are shown exactly as received.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Craigslist
{
    public class productOffer
    {
        
        public string ProductName { get; set; }
        
        public string StoreName { get; set; }
        
        public string StoreLogo { get; set; }
        
        public string OfferUrl { get; set; }
        
        /// <summary>
        /// Holds the price with a leading dollar sign, for example "$19.99" from a base price of
        /// 19.99.
        /// </summary>
        public string Price { get; set; }
    }

    public class productDetails
    {
        public string ProductName { get; set; }

        public string Description { get; set; }

        public string ImageURL { get; set; }

        public string webLink { get; set; }
    }

    public class productReview
    {

        public string authorID { get; set; }

        public string postDate { get; set; }

        public string summary { get; set; }

        public string pros { get; set; }
        
        public string cons { get; set; }
        
        public string bottomLine { get; set; }
        
        public string reviewContent { get; set; }

        public string fullReviewURL { get; set; }

        public string overallRating { get; set; }
    }
}
