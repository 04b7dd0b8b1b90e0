/*
 * Moves a double along a cosine ease-in-out curve between the optional From and To endpoints. WPF
 * calls GetCurrentValueCore on each clock tick. A null endpoint falls back to the origin or
 * destination value that WPF passes in.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace IxneRix
{
    /// <summary>
    /// 响应曲线动画
    /// </summary>
    public class EaseMoveAnimation : DoubleAnimationBase
    {
        /// <summary>
        /// A null default means unset, so the animation starts from the property's current origin
        /// value.
        /// </summary>
        public static readonly DependencyProperty FromProperty =  DependencyProperty.Register("From",  typeof(double?),  typeof(EaseMoveAnimation),  new PropertyMetadata(null));
        /// <summary>
        /// A null default means unset, so the animation ends at the destination value WPF supplies.
        /// </summary>
        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To",  typeof(double?),  typeof(EaseMoveAnimation), new PropertyMetadata(null));
        
        public double? From
        {
            get 
            {
                return (double?)GetValue(FromProperty);
            }
            set 
            {
                SetValue(FromProperty, value);
            }
        }
        public double? To
        {
            get 
            {
                return (double?)GetValue(ToProperty);
            }
            set 
            {
                SetValue(ToProperty, value);
            }
        }

        /// <summary>
        /// Cosine ease between the endpoints. For from 0 to 100, progress 0.25 gives 50 × (1 −
        /// cos(π/4)) ≈ 14.6, and progress 0.5 gives 50.
        /// </summary>
        protected override double GetCurrentValueCore(double defaultOriginValue, double defaultDestinationValue, AnimationClock animationClock)
        {
            double from = From == null ? defaultOriginValue : From.Value;
            double to = To == null ? defaultDestinationValue : To.Value;
            double total = to - from;
            // Progress 0 gives from, and progress 1 gives to, since cos π is −1 and total/2 × 2 is
            // total. The slope is zero at both ends, so motion starts and stops gently.
            return (total / 2) * ( 1 - Math.Cos(Math.PI * animationClock.CurrentProgress.Value)) + from;
        }


        /// <summary>
        /// Freezable needs this factory to clone the animation.
        /// </summary>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new EaseMoveAnimation();
        }
    }
}
