/*
 * Full-screen viewer that shows one image at a time from the shared ItemDetailsPage.imageUriList,
 * starting at the index passed in the query string. A flick moves to the next image, wrapping
 * round to the first, and plays a slide-left transition. Double-tap and the back key both clear
 * ItemDetailsPage.originUri, and double-tap also navigates back. Leaving the page stores the list
 * in PhoneApplicationService state under "imageUriList". Arriving reads it back from there when
 * the static list is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Shell;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Navigation;  
using System.ServiceModel.Syndication;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;

namespace Craigslist
{
    public partial class ImagePage : PhoneApplicationPage
    {
        /// <summary>
        /// Zero-based position in imageUriList, taken from the "index" query parameter.
        /// </summary>
        public int imageIndex;
        /// <summary>
        /// Set in OnNavigatedTo from the list's length and used as the wrap-around bound.
        /// </summary>
        public int imageTotalCount;

        // Constructor
        public ImagePage()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(ImagePage_Loaded);
        }

        void ImagePage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void GestureListenerFlick(object sender, FlickGestureEventArgs e)
        {
            // Any flick, whatever its direction, advances. With 3 images, index 2 becomes 3, which
            // is >= 3, so it wraps to 0 and the counter reads "showing 1 of 3 images".
            imageIndex++;
            if (imageIndex >= imageTotalCount)
                imageIndex = 0;

            Image.Source = new BitmapImage(ItemDetailsPage.imageUriList.ElementAt(imageIndex));
            showCount.Text = "showing " + (imageIndex + 1).ToString() + " of " + imageTotalCount + " images";

            // transition next image in
            TransitionElement inTransition = this.TransitionElement("SlideLeftFadeIn");

            // The transition is taken from the frame's current page, which is this page while it
            // is shown.
            PhoneApplicationPage currentPage = (PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content;
            ITransition transition = inTransition.GetTransition(currentPage);
            transition.Completed += delegate(object c, EventArgs d)
            {
                transition.Stop();
            };

            transition.Begin();
        }


        /// <summary>
        /// Enum.Parse with ignoreCase false needs the exact member name and throws for an unknown
        /// name; the SlideTransition is returned as a TransitionElement.
        /// </summary>
        private TransitionElement TransitionElement(string mode)
        {
            // Convert the mode string to a 
            // SlideTransitionMode member.
            var t = (SlideTransitionMode)Enum.Parse(typeof(SlideTransitionMode), mode, false);

            // Create a SlideTransition for the indicated mode.
            var transition = new SlideTransition { Mode = t };

            return transition;
        }

        private void GestureListener_DoubleTap(object sender, GestureEventArgs e)
        {
            ItemDetailsPage.originUri = null;
            NavigationService.GoBack();
        }

        /// <summary>
        /// e.Cancel is not set, so the back navigation still goes ahead after originUri is cleared.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            ItemDetailsPage.originUri = null;
        }

        /// <summary>
        /// The existing key is removed first because Add throws if the key is already present.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // save state and page variable
            if (PhoneApplicationService.Current.State.ContainsKey("imageUriList"))
                // maybe redundant, but can't hurt
                PhoneApplicationService.Current.State.Remove("imageUriList");
            // send it back to detail page
            PhoneApplicationService.Current.State.Add("imageUriList", ItemDetailsPage.imageUriList);
        }
     
      
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // get the page counter
            try
            {
                // A missing "index" key, a non-numeric value, a null list or an out-of-range index
                // all throw. The catch below swallows these, so the page keeps whatever it showed
                // before.
                string index = NavigationContext.QueryString["index"];
                // convert to int
                imageIndex = Convert.ToInt32(index);

                // restore the list from the saved state if it is missing
                if (ItemDetailsPage.imageUriList == null || ItemDetailsPage.imageUriList.Count()==0)
                {
                    if (PhoneApplicationService.Current.State.ContainsKey("imageUriList"))
                    {
                        // The "as" cast yields null if the stored value is not an
                        // IEnumerable<Uri>. The Count() below then throws into the catch.
                        var imageUriListTemp = PhoneApplicationService.Current.State["imageUriList"] as IEnumerable<Uri>;
                        Utils.Trace("***** in imagePage: OnNavigatedTo: Found List\t ( " + DateTime.Now.Ticks + " *****)");
                        
                        // save it for re-use
                        ItemDetailsPage.imageUriList = imageUriListTemp;
                    }
                }
                imageTotalCount = ItemDetailsPage.imageUriList.Count();

                // select the next image in the list
                showCount.Text = "showing " + (imageIndex + 1).ToString() + " of " + imageTotalCount + " images";
                // Example: index "2" in a list of 5 shows the third image and "showing 3 of 5
                // images".
                Image.Source = new BitmapImage(ItemDetailsPage.imageUriList.ElementAt(imageIndex));

            }
            catch (System.Exception)
            {
                // ignore errors for now
            }
       }
    }
}
