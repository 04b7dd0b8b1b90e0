// Stand-in for the WMControl library's WMButton (a third-party WPF button that is not served).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WMControl
{
    /// <summary>
    /// A flat button: it shows Background at rest, MyMoverBrush while the mouse is over it and
    /// MyEnterBrush while pressed (each only when set), with its Content centred.
    /// </summary>
    public class WMButton : Button
    {
        public static readonly DependencyProperty MyMoverBrushProperty = DependencyProperty.Register(
            "MyMoverBrush", typeof(Brush), typeof(WMButton), new PropertyMetadata(null));

        public static readonly DependencyProperty MyEnterBrushProperty = DependencyProperty.Register(
            "MyEnterBrush", typeof(Brush), typeof(WMButton), new PropertyMetadata(null));

        private static readonly DependencyPropertyKey ShownBrushPropertyKey = DependencyProperty.RegisterReadOnly(
            "ShownBrush", typeof(Brush), typeof(WMButton), new PropertyMetadata(null));

        private static readonly DependencyProperty ShownBrushProperty = ShownBrushPropertyKey.DependencyProperty;

        public WMButton()
        {
            // Set as a local value: the theme style for Button would override a metadata default.
            Template = CreateTemplate();
            UpdateShownBrush();
        }

        public Brush MyMoverBrush
        {
            get { return (Brush)GetValue(MyMoverBrushProperty); }
            set { SetValue(MyMoverBrushProperty, value); }
        }

        public Brush MyEnterBrush
        {
            get { return (Brush)GetValue(MyEnterBrushProperty); }
            set { SetValue(MyEnterBrushProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsMouseOverProperty || e.Property == IsPressedProperty || e.Property == BackgroundProperty
                || e.Property == MyMoverBrushProperty || e.Property == MyEnterBrushProperty)
            {
                UpdateShownBrush();
            }
        }

        private void UpdateShownBrush()
        {
            Brush brush = Background;
            if (IsPressed && MyEnterBrush != null)
            {
                brush = MyEnterBrush;
            }
            else if (IsMouseOver && MyMoverBrush != null)
            {
                brush = MyMoverBrush;
            }
            SetValue(ShownBrushPropertyKey, brush);
        }

        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            presenter.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            presenter.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);

            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(ShownBrushProperty));
            border.AppendChild(presenter);

            ControlTemplate template = new ControlTemplate(typeof(WMButton));
            template.VisualTree = border;
            return template;
        }
    }
}
