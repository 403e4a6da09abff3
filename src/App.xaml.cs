using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using System.IO.IsolatedStorage;
using Microsoft.Phone.Marketplace;

namespace Craigslist
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Tick counts let the trace show the order of lifecycle events.
            Utils.Trace("***** in Application Launching\t\t ( " + DateTime.Now.Ticks + " *****)");
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // The license is checked here each time the app returns to the foreground. Launching
            // does not check it, so isTrial keeps whatever Settings last held.
            LicenseInformation licenseInfo = new LicenseInformation();

            Utils.Trace("***** in Application Activated\t\t" + DateTime.Now.Ticks + " *****)");

            Settings.isTrial = licenseInfo.IsTrial();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            Utils.Trace("***** in Application Deactivated\t\t " + DateTime.Now.Ticks + " *****)");
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            Utils.Trace("***** in Application Closing\t\t " + DateTime.Now.Ticks + " *****)");
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, System.Windows.ApplicationUnhandledExceptionEventArgs e)
        {
            // Exceptions from a NotFound web response, the browser networking stack, ImageTools or
            // the ad control are marked handled so the app keeps running. Every other exception
            // stays unhandled.
            if (e.ExceptionObject.Message == "The remote server returned an error: NotFound." ||
                e.ExceptionObject.StackTrace.Contains("System.Net.Browser") ||
                e.ExceptionObject.StackTrace.Contains("ImageTools") ||
                e.ExceptionObject.StackTrace.Contains("adMob"))
            {
                e.Handled = true;
            }

            // This runs after the filter above, so swallowed exceptions still break into an
            // attached debugger.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The constructor calls this, and the flag stops a second call from creating another
            // frame and adding the handlers twice.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // The first completed navigation makes the frame visible, and that handler then
            // removes itself so it runs only once.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
