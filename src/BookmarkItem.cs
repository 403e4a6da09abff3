/*
 * Holds one saved posting as a data contract. Every property carries DataMember, so a
 * DataContractSerializer writes and reads all eight of them.
 */
using System;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;

namespace Craigslist
{
    [DataContract]
    public class BookmarkItem
    {
        /// <summary>
        /// Sets only Uri, Title, DatePosted, Html and Email; Url, DateAdded and ImageList stay null
        /// until assigned. The parameter order puts html before dateposted.
        /// </summary>
        public BookmarkItem(Uri uri, string title, string html, string dateposted, string email)
        {
            this.Uri = uri;
            this.Title = title;
            this.DatePosted = dateposted;
            this.Html = html;
            this.Email = email;
        }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string DatePosted { get; set; }

        [DataMember]
        public string DateAdded { get; set; }

        [DataMember]
        public string Html { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string ImageList { get; set; }

        [DataMember]
        public Uri Uri { get; set; }
    }
}
