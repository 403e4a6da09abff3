// Replacement for the outside servers the app talks to: the shopping API (keyword search, offers,
// reviews), computed from Data/products.csv, Data/offers.csv and Data/reviews.csv.
using System.Globalization;
using System.Xml.Linq;

namespace Server
{
    public static class Shopping
    {
        static readonly XNamespace Ns = "urn:types.partner.api.shopping.com";
        const string ImageHost = "http://images.shop.example";

        // id,name,shortDescription,fullDescription
        static readonly List<string[]> Products = ReplacementServer.ReadCsv("products.csv");
        // productId,store,basePrice
        static readonly List<string[]> OfferRows = ReplacementServer.ReadCsv("offers.csv");
        // productId,authorID,postDate,overallRating,summary,pros,cons,reviewContent
        static readonly List<string[]> ReviewRows = ReplacementServer.ReadCsv("reviews.csv");

        static string Slug(string s)
        {
            return new string(s.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '-').ToArray());
        }

        /// <summary>Average review rating rounded to a half star; 0 without reviews.</summary>
        static double Rating(string pid)
        {
            var r = ReviewRows.Where(x => x[0] == pid).Select(x => double.Parse(x[3], CultureInfo.InvariantCulture)).ToList();
            return r.Count == 0 ? 0 : Math.Round(r.Average() * 2) / 2;
        }

        static XElement Image(string pid, int size)
        {
            return new XElement(Ns + "image", new XAttribute("available", "true"),
                new XAttribute("height", size), new XAttribute("width", size),
                new XElement(Ns + "sourceURL", ImageHost + "/pr/" + pid + "_" + size + ".jpg"));
        }

        static XDocument Response(IEnumerable<XElement> products)
        {
            var list = products.ToList();
            return new XDocument(new XElement(Ns + "GeneralSearchResponse",
                new XElement(Ns + "categories", new XElement(Ns + "category", new XAttribute("id", "1"),
                    new XElement(Ns + "items",
                        new XAttribute("matchedItemCount", list.Count), new XAttribute("returnedItemCount", list.Count),
                        list)))));
        }

        /// <summary>Products whose name or descriptions contain every word of term.</summary>
        public static XDocument Search(string term)
        {
            var words = (term ?? "").ToLowerInvariant().Split(new[] { ' ', '+', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return Response(Products
                .Where(p => words.All(w => (p[1] + " " + p[2] + " " + p[3]).ToLowerInvariant().Contains(w)))
                .Select(p =>
                {
                    double rating = Rating(p[0]);
                    return new XElement(Ns + "product", new XAttribute("id", p[0]),
                        new XElement(Ns + "name", p[1]),
                        new XElement(Ns + "shortDescription", p[2]),
                        new XElement(Ns + "images", Image(p[0], 100)),
                        new XElement(Ns + "rating",
                            new XElement(Ns + "reviewCount", ReviewRows.Count(r => r[0] == p[0])),
                            new XElement(Ns + "averageRating", rating.ToString(CultureInfo.InvariantCulture)),
                            new XElement(Ns + "ratingImage", new XElement(Ns + "sourceURL",
                                ImageHost + "/stars/stars_" + rating.ToString("0.0", CultureInfo.InvariantCulture).Replace('.', '_') + ".gif"))));
                }));
        }

        /// <summary>One product with three images, its web link and each store's offer.</summary>
        public static XDocument Offers(string pid)
        {
            return Response(Products.Where(p => p[0] == pid).Select(p => new XElement(Ns + "product", new XAttribute("id", p[0]),
                new XElement(Ns + "name", p[1]),
                new XElement(Ns + "shortDescription", p[2]),
                new XElement(Ns + "fullDescription", p[3]),
                new XElement(Ns + "images", Image(p[0], 60), Image(p[0], 100), Image(p[0], 400)),
                new XElement(Ns + "productURL", "http://www.shop.example/product/" + p[0]),
                new XElement(Ns + "offers", OfferRows.Where(o => o[0] == p[0]).Select(o => new XElement(Ns + "offer",
                    new XAttribute("id", p[0] + "-" + Slug(o[1])),
                    new XElement(Ns + "name", p[1]),
                    new XElement(Ns + "basePrice", new XAttribute("currency", "USD"), o[2]),
                    new XElement(Ns + "offerURL", "http://www.shop.example/offer/" + p[0] + "/" + Slug(o[1])),
                    new XElement(Ns + "store", new XAttribute("id", Slug(o[1])),
                        new XElement(Ns + "name", o[1]),
                        new XElement(Ns + "logo", new XElement(Ns + "sourceURL", ImageHost + "/store/" + Slug(o[1]) + ".gif")))))))));
        }

        /// <summary>One product with its consumer reviews (possibly none).</summary>
        public static XDocument Reviews(string pid)
        {
            return Response(Products.Where(p => p[0] == pid).Select(p => new XElement(Ns + "product", new XAttribute("id", p[0]),
                new XElement(Ns + "name", p[1]),
                new XElement(Ns + "reviews", ReviewRows.Where(r => r[0] == pid).Select((r, i) => new XElement(Ns + "consumerReview",
                    new XElement(Ns + "authorID", r[1]),
                    new XElement(Ns + "postDate", r[2]),
                    new XElement(Ns + "summary", r[4]),
                    new XElement(Ns + "pros", r[5]),
                    new XElement(Ns + "cons", r[6]),
                    new XElement(Ns + "reviewContent", r[7]),
                    new XElement(Ns + "fullReviewURL", "http://www.shop.example/review/" + pid + "/" + (i + 1)),
                    new XElement(Ns + "rating", new XElement(Ns + "overallRating", r[3]))))))));
        }
    }
}
