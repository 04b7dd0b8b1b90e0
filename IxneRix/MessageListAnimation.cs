using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace IxneRix
{
    /// <summary>
    /// Slide-in and fade-out animations of one list row or header. The show animation moves a
    /// property (Canvas.Top) From → To; the caller changes From/To between runs to shift the row.
    /// All times are in seconds.
    /// </summary>
    public class MessageListAnimation
    {
        private const double HIDE_DURATION = 0.2;

        // The row starts 110 px above the list (the callers set Canvas.Top to -110).
        private double m_from = -110;
        private double m_to = 0;
        private double m_beginTime = 0;
        private double m_duration = 0.2;

        private UIElement m_showElement;
        private DependencyProperty m_showProperty;
        private DoubleAnimation m_showAnimation;

        public double AnimationFrom
        {
            get { return m_from; }
            set { m_from = value; }
        }

        public double AnimationTo
        {
            get { return m_to; }
            set { m_to = value; }
        }

        public double AnimationBeginTime
        {
            get { return m_beginTime; }
            set { m_beginTime = value; }
        }

        public double AnimationDuration
        {
            get { return m_duration; }
            set { m_duration = value; }
        }

        /// <summary>
        /// Animates property on element from AnimationFrom to AnimationTo and calls loaded with the
        /// element when done. A show animation replaced by a newer one or stopped does not call back.
        /// </summary>
        public void ShowAnimation(UIElement element, DependencyProperty property, ListViteDelegate_ItemLoaded loaded)
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = m_from;
            animation.To = m_to;
            animation.BeginTime = TimeSpan.FromSeconds(m_beginTime);
            animation.Duration = new Duration(TimeSpan.FromSeconds(m_duration));
            animation.Completed += delegate(object sender, EventArgs e)
            {
                if (m_showAnimation != animation)
                {
                    return;
                }

                m_showAnimation = null;
                if (loaded != null)
                {
                    loaded(element);
                }
            };

            m_showElement = element;
            m_showProperty = property;
            m_showAnimation = animation;
            element.BeginAnimation(property, animation);
        }

        /// <summary>
        /// Fades the element out after beginTime seconds, then calls unload.
        /// </summary>
        public void HideAnimation(UIElement element, double beginTime, ListViteDelegate_ItemUnLoad unload)
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.To = 0;
            animation.BeginTime = TimeSpan.FromSeconds(beginTime);
            animation.Duration = new Duration(TimeSpan.FromSeconds(HIDE_DURATION));
            animation.Completed += delegate(object sender, EventArgs e)
            {
                if (unload != null)
                {
                    unload();
                }
            };

            element.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        /// <summary>
        /// Stops the running show animation; the property returns to its base value.
        /// </summary>
        public void StopShowAnimation()
        {
            if (m_showElement != null && m_showProperty != null)
            {
                m_showAnimation = null;
                m_showElement.BeginAnimation(m_showProperty, null);
            }
        }
    }
}
