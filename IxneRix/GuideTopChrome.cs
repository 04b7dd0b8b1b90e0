/*
 * Templated control that lets the user pick how the top bar opens, using two buttons as radio
 * buttons whose chosen state is the visibility of an image inside each button's own template.
 * OnApplyTemplate finds the cancel and radio parts and wires their clicks; each radio click shows
 * its own image and hides the other's. Cancel reads the choice through whichChecked, stores it in
 * App.topBarOpenMode and, when the registry key opens, as topBarOpenMode, then asks the parent
 * GuideTopAdorner to raise its Cancel event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace IxneRix
{
    /// <summary>
    /// The two Choose images are looked up in the radio buttons' templates with FindName, not
    /// through GetTemplateChild on this control.
    /// </summary>
    [TemplatePart(Name = "PART_Cancel", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Radio1", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Radio1Choose", Type = typeof(Image))]
    [TemplatePart(Name = "PART_Radio2", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Radio2Choose", Type = typeof(Image))]
    public class GuideTopChrome : Control
    {
        private Button cancelButton;
        private Button radio1;
        private Button radio2;
        private Image radio1Choose;
        private Image radio2Choose;

        /// <summary>
        /// Defaults to true, so the cancel button shows unless this is set to false.
        /// </summary>
        public static readonly DependencyProperty AllowCancelProperty =
            DependencyProperty.Register("AllowCancel", typeof(bool), typeof(GuideTopChrome), new UIPropertyMetadata(true, OnAllowCancelPropertyChangedCallback));

        public bool AllowCancel
        {
            get { return (bool)GetValue(AllowCancelProperty); }

            set { SetValue(AllowCancelProperty, value); }
        }

        static GuideTopChrome()
        {
            // Points the default style key at this type, so the template with the named parts
            // comes from the theme style for GuideTopChrome.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GuideTopChrome), new FrameworkPropertyMetadata(typeof(GuideTopChrome)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            cancelButton = GetTemplateChild("PART_Cancel") as Button;
            if (cancelButton != null)
            {
                cancelButton.Click += new RoutedEventHandler(cancelButton_Click);
                // AllowCancel may have been set before the template gave the part.
                cancelButton.Visibility = AllowCancel ? Visibility.Visible : Visibility.Collapsed;
            }

            radio1 = GetTemplateChild("PART_Radio1") as Button;
            if (radio1 != null)
            {
                radio1.Click += new RoutedEventHandler(radio1Button_Click);
            }

            radio2 = GetTemplateChild("PART_Radio2") as Button;
            if (radio2 != null)
            {
                radio2.Click += new RoutedEventHandler(radio2Button_Click);
            }

        }

        

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Button btnChecked = whichChecked();

            RegistryKey xphonekey = App.OpenXPhoneRegKey();
            // Click is set first as the fallback, and stays when whichChecked returns null because
            // there is no radio1 part.
            App.topBarOpenMode = TopBarOpenMode.Click;
            
            if (btnChecked != null)
            {
                if (btnChecked.Equals(radio1))
                {
                    App.topBarOpenMode = TopBarOpenMode.Click;
                    if (xphonekey != null)
                    {
                        // The registry value is 1 for Click (radio1) and 0 for Auto (radio2).
                        xphonekey.SetValue("topBarOpenMode", 1);
                    }
                }
                else if (btnChecked.Equals(radio2))
                {
                    App.topBarOpenMode = TopBarOpenMode.Auto;
                    if (xphonekey != null)
                    {
                        xphonekey.SetValue("topBarOpenMode", 0);
                    }
                }
            }

            // The chrome must be the direct visual child of a GuideTopAdorner, as that adorner's
            // constructor makes it; any other parent leaves this null and the call below throws.
            GuideTopAdorner parent = VisualTreeHelper.GetParent(this) as GuideTopAdorner;
            parent.FireCancel();
        }

        private void radio1Button_Click(object sender, RoutedEventArgs e)
        {
            // The image is found once and cached; if the template has none, the click changes
            // nothing.
            if (radio1Choose == null)
            {
                radio1Choose = radio1.Template.FindName("PART_Radio1Choose", radio1) as Image;
            }

            if (radio1Choose != null)
            {
                // Clicking the already chosen option returns early, so a radio cannot be unchecked
                // by clicking it again.
                if (radio1Choose.Visibility == Visibility.Visible)
                {
                    return;
                }

                CheckRadioButton(radio1, true);
                CheckRadioButton(radio2, false);
            }
        }

        private void radio2Button_Click(object sender, RoutedEventArgs e)
        {
            if (radio2Choose == null)
            {
                radio2Choose = radio2.Template.FindName("PART_Radio2Choose", radio2) as Image;
            }

            if (radio2Choose != null)
            {
                if (radio2Choose.Visibility == Visibility.Visible)
                {
                    return;
                }

                CheckRadioButton(radio2, true);
                CheckRadioButton(radio1, false);
            }
        }

        private void CheckRadioButton(Object o, Boolean bChk)
        {
            Button b = o as Button;
            Image i = null;

            // Only radio1 and radio2 map to an image; any other button is left alone.
            if(b.Equals(radio1) == true)
            {
                i = radio1.Template.FindName("PART_Radio1Choose", radio1) as Image;
            }
            else if(b.Equals(radio2) == true)
            {
                i = radio2.Template.FindName("PART_Radio2Choose", radio2) as Image;

            }

            if(i != null)
            {
                // Hidden, not Collapsed, so the unchosen image keeps its space and the layout does
                // not shift.
                if (bChk == true)
                {
                    i.Visibility = Visibility.Visible;
                }
                else
                {
                    i.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Only radio1's image is read: visible, or no image in the template, means radio1 (the
        /// default Click); any other state means radio2. Returns null when there is no radio1 part.
        /// </summary>
        private Button whichChecked()
        {
            Image radio1Image = null;
            Button retBtn = null;

            if (radio1 != null)
            {
                radio1Image = radio1.Template.FindName("PART_Radio1Choose", radio1) as Image;

                if (radio1Image == null || radio1Image.Visibility == Visibility.Visible)
                {
                    retBtn = radio1;
                }
                else
                {
                    retBtn = radio2;
                }
            }

            return retBtn;
        }

        public static void OnAllowCancelPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GuideTopChrome chrome = d as GuideTopChrome;
            bool newValue = (bool)e.NewValue;

            // GetTemplateChild finds nothing until a template is applied, so this only acts on
            // later changes.
            Button cancelButton = chrome.GetTemplateChild("PART_Cancel") as Button;
            if (cancelButton != null)
            {
                if (newValue == true)
                {
                    cancelButton.Visibility = Visibility.Visible;
                }
                else
                {
                    cancelButton.Visibility = Visibility.Collapsed;

                }
            }
        } 
    }
}
