/*
 * Adorner that shows a GuideTopChrome over the adorned element, with that element as the chrome's
 * data context, and passes the chrome's cancel on as its own Cancel event through FireCancel.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace IxneRix
{
    public class GuideTopAdorner : Adorner
    {
        public event EventHandler Cancel;

        private GuideTopChrome chrome;

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        public GuideTopAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = true;

            chrome = new GuideTopChrome();
            chrome.DataContext = adornedElement;
            AddVisualChild(chrome);
        }

        public void FireCancel()
        {
            if (Cancel != null)
            {
                Cancel(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The index is ignored because VisualChildrenCount reports exactly one child, the chrome.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return chrome;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            chrome.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
