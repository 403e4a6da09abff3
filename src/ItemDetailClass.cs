/*
 * Data-contract holder for the strings of one detail feed entry. Only the properties marked
 * DataMember take part in data-contract serialization.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Windows.Threading; 
using System.Windows.Resources;
using System.Xml.Serialization;
using Microsoft.Phone.Shell;
using System.ServiceModel.Syndication;
using Microsoft.Phone.Tasks;
using System.Runtime.Serialization;

namespace Craigslist
{
    /// <summary>
    /// contains a set of strings corresponding to the desciption on the detail feeds
    /// </summary>
    [DataContract]
    public class ItemDetailClass
    {
        [DataMember]
        public string Title { get; set; }
        public ItemDetailClass() { }

        [DataMember]
        public string Summary { get; set; }
        /// <summary>
        /// Links is a single string, not a collection.
        /// </summary>
        [DataMember]
        public string Links{get;set;}
        /// <summary>
        /// The posting date is kept as text and is never parsed here.
        /// </summary>
        [DataMember]
        public string PostedDate { get; set; }
    }
   
}
