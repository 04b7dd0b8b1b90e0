using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace IxneRix
{
    /// <summary>
    /// One line of text that can scroll from the right edge of the control to past its left edge.
    /// </summary>
    public partial class MarqueeControl : UserControl
    {
        public delegate void MarqueeFinished();

        // Scrolling speed in pixels per second: the duration grows with the distance.
        private const double SPEED = 60;

        private DoubleAnimation m_animation;

        public MarqueeFinished MarqueeFinishedDelegate
        {
            get;
            set;
        }

        public string TextContent
        {
            get { return MarqueeText.Text; }
            set { MarqueeText.Text = value; }
        }

        public MarqueeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Width of the whole text in the TextBlock's font, in device-independent units.
        /// </summary>
        public double MeasureTextWidth()
        {
            FormattedText formatted = new FormattedText(
                MarqueeText.Text ?? string.Empty,
                CultureInfo.CurrentCulture,
                MarqueeText.FlowDirection,
                new Typeface(MarqueeText.FontFamily, MarqueeText.FontStyle, MarqueeText.FontWeight, MarqueeText.FontStretch),
                MarqueeText.FontSize,
                MarqueeText.Foreground,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            return formatted.WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// Scrolls the text from the right edge until it has left on the left, starting after
        /// beginTime seconds. MarqueeFinishedDelegate is called when a non-repeating run ends.
        /// </summary>
        public void ShowMarquee(double beginTime, bool repeat, FillBehavior fillBehavior)
        {
            StopMarquee();

            double width = ActualWidth > 0 ? ActualWidth : Width;
            if (double.IsNaN(width))
            {
                width = 0;
            }
            double textWidth = MeasureTextWidth();

            DoubleAnimation animation = new DoubleAnimation();
            animation.From = width;
            animation.To = -textWidth;
            animation.BeginTime = TimeSpan.FromSeconds(beginTime);
            animation.Duration = new Duration(TimeSpan.FromSeconds((width + textWidth) / SPEED));
            animation.FillBehavior = fillBehavior;
            if (repeat)
            {
                animation.RepeatBehavior = RepeatBehavior.Forever;
            }
            animation.Completed += delegate(object sender, EventArgs e)
            {
                // A run that was stopped or replaced does not report.
                if (m_animation != animation)
                {
                    return;
                }

                m_animation = null;
                if (MarqueeFinishedDelegate != null)
                {
                    MarqueeFinishedDelegate();
                }
            };

            m_animation = animation;
            MarqueeTransform.X = width;
            MarqueeTransform.BeginAnimation(TranslateTransform.XProperty, animation);
        }

        /// <summary>
        /// Stops scrolling and puts the text back at the left edge.
        /// </summary>
        public void StopMarquee()
        {
            m_animation = null;
            MarqueeTransform.BeginAnimation(TranslateTransform.XProperty, null);
            MarqueeTransform.X = 0;
        }
    }
}
