using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IxneRix
{
    /// <summary>
    /// While IsBusy is true, covers itself with a GuideTopAdorner (the first-run guide) in the
    /// adorner layer. Cancel is raised when the guide's cancel button is clicked.
    /// </summary>
    public class GuideTopDecorator : Decorator
    {
        public event EventHandler Cancel;

        private GuideTopAdorner m_adorner;

        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(GuideTopDecorator), new FrameworkPropertyMetadata(false, OnIsBusyChanged));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public GuideTopDecorator()
        {
            // The adorner layer exists only once the decorator is in a loaded window.
            Loaded += delegate(object sender, RoutedEventArgs e)
            {
                UpdateAdorner();
            };
        }

        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GuideTopDecorator)d).UpdateAdorner();
        }

        private void UpdateAdorner()
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null)
            {
                return;
            }

            if (IsBusy && m_adorner == null)
            {
                m_adorner = new GuideTopAdorner(this);
                m_adorner.Cancel += Adorner_Cancel;
                layer.Add(m_adorner);
            }
            else if (!IsBusy && m_adorner != null)
            {
                m_adorner.Cancel -= Adorner_Cancel;
                layer.Remove(m_adorner);
                m_adorner = null;
            }
        }

        private void Adorner_Cancel(object sender, EventArgs e)
        {
            if (Cancel != null)
            {
                Cancel(this, EventArgs.Empty);
            }
        }
    }
}
