/*
 * Animated busy indicator that starts running and becomes visible as soon as it is constructed,
 * and rescales its drawing whenever the control is resized.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Craigslist
{
    public partial class SpinnerControl : UserControl
    {
        public SpinnerControl()
        {
            InitializeComponent();

            SizeChanged += SpinnerControl_SizeChanged;
            Start();
        }

        void SpinnerControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize != e.PreviousSize)
            {
                canvas.Width = e.NewSize.Width;
                canvas.Height = e.NewSize.Height;

                // The scale factors divide by 17, so a 34 by 34 control draws at twice the base
                // size.
                scaleTransform.ScaleX = e.NewSize.Width / 17;
                scaleTransform.ScaleY = e.NewSize.Height / 17;
            }
        }

        public void Start()
        {
            Start(true);
        }

        /// <summary>
        /// Start(false) begins the animation without changing visibility, and Stop(false) likewise
        /// halts it without hiding the control.
        /// </summary>
        public void Start(bool show)
        {
            Animation.Begin();

            if (show)
                Visibility = Visibility.Visible;
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool hide)
        {
            Animation.Stop();

            if (hide)
                Visibility = Visibility.Collapsed;
        }
    }
}
