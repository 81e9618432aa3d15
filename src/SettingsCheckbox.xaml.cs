/*
 * A settings toggle that binds its IsChecked state two-way to a named application setting and
 * shows that state by dimming an attached element. It starts hidden and appears only once
 * PositionAt gives it an anchor element. Its Margin then comes from the anchor's position in the
 * window plus OffsetX and OffsetY, and it is recomputed whenever either offset changes. Callers
 * supply the dimmed element with ControlElement and the anchor with PositionAt. After that,
 * IsChecked changes from code or the binding update the opacity through the property callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for SettingsCheckbox.xaml
    /// </summary>
    public partial class SettingsCheckbox : UserControl
    {
        /// <summary>
        /// Element whose opacity follows IsChecked; while this is null, opacity is left untouched.
        /// </summary>
        UIElement _elemControlled;
        /// <summary>
        /// Anchor element whose position in the window sets this control's margin; it stays null
        /// until PositionAt is called.
        /// </summary>
        private UIElement _elemPos;
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
    "Text", typeof(string), typeof(SettingsCheckbox), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
                "IsChecked", typeof(bool), typeof(SettingsCheckbox), new PropertyMetadata(OnIsCheckedChanged));
        public static readonly DependencyProperty DistanceProperty = DependencyProperty.Register(
    "Distance", typeof(double), typeof(SettingsCheckbox), new PropertyMetadata(50.0));

        public static readonly DependencyProperty OffsetXProperty = DependencyProperty.Register(
    "OffsetX", typeof(double), typeof(SettingsCheckbox), new FrameworkPropertyMetadata(0.0,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, OnOffsetChanged));

        public static readonly DependencyProperty OffsetYProperty = DependencyProperty.Register(
"OffsetY", typeof(double), typeof(SettingsCheckbox), new FrameworkPropertyMetadata(0.0,
FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, OnOffsetChanged));

        /// <summary>
        /// When false, IsChecked changes leave the controlled element's opacity alone.
        /// </summary>
        internal bool ControlOpacity { get; set; } = true;

        public SettingsCheckbox()
        {
            InitializeComponent();

            // Kept hidden until PositionAt places it, so it never shows at an unpositioned margin.
            Visibility = Visibility.Hidden;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public void ControlElement(UIElement elem)
        {
            _elemControlled = elem;
        }

        public void PositionAt(UIElement elem)
        {
            _elemPos = elem;
            Reposition();
            Visibility = Visibility.Visible;
        }

        public void Reposition()
        {
            if (_elemPos == null)
                return;
            // Maps the anchor's top-left corner into its window's coordinates; the anchor must be
            // connected to a window's visual tree, otherwise the transform fails.
            Point pos = _elemPos.TransformToAncestor(Window.GetWindow(_elemPos))
  .Transform(new Point(0, 0));
            // Example: an anchor at (120, 40) with OffsetX 10 and OffsetY -5 gives a left margin
            // of 130 and a top margin of 35.
            Margin = new Thickness(pos.X + OffsetX, pos.Y + OffsetY, 0, 0);
        }

        public void BindToBool(string prop)
        {
            Binding b = new Binding();
            b.Source = Properties.Settings.Default;
            b.Path = new PropertyPath(prop);
            // TwoWay with the PropertyChanged trigger writes each change back to the setting
            // immediately rather than when focus is lost.
            b.Mode = BindingMode.TwoWay;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            BindingOperations.SetBinding(this, SettingsCheckbox.IsCheckedProperty, b);
        }

        public void BindToVisibility(string prop)
        {
            Binding b = new Binding();
            b.Source = Properties.Settings.Default;
            b.Path = new PropertyPath(prop);
            b.Mode = BindingMode.TwoWay;
            // Same binding as BindToBool, but values pass through VisToBool between the setting
            // and IsChecked.
            b.Converter = new VisToBool();
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            BindingOperations.SetBinding(this, SettingsCheckbox.IsCheckedProperty, b);
        }

        public void SetAttachedElementOpacity()
        {
            if (!ControlOpacity)
                return;
            if (_elemControlled == null)
                return;
            // Checked shows the element fully opaque; unchecked dims it to 0.3.
            if (IsChecked)
                _elemControlled.Opacity = 1.0;
            else
                _elemControlled.Opacity = 0.3;
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Runs on every IsChecked change, whether it comes from code or from the settings binding,
        /// so the opacity tracks the setting.
        /// </summary>
        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingsCheckbox tb = (SettingsCheckbox)d;
            bool n = (bool)e.NewValue;
            tb.SetAttachedElementOpacity();
        }

        public double Distance
        {
            get { return (double)GetValue(DistanceProperty); }
            set { SetValue(DistanceProperty, value); }
        }

        public double OffsetX
        {
            get { return (double)GetValue(OffsetXProperty); }
            set { SetValue(OffsetXProperty, value); }
        }

        public double OffsetY
        {
            get { return (double)GetValue(OffsetYProperty); }
            set { SetValue(OffsetYProperty, value); }
        }

        /// <summary>
        /// Called for both OffsetX and OffsetY, so changing either one moves the control at once if
        /// an anchor is set.
        /// </summary>
        private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingsCheckbox tb = (SettingsCheckbox)d;
            tb.Reposition();
        }

        /// <summary>
        /// Depth-first search of the visual tree below parent for a descendant of type T, which
        /// must also match by Name when childName is non-empty; returns null when parent is null or
        /// nothing matches.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
                return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject childObject = VisualTreeHelper.GetChild(parent, i);
                T child = childObject as T;
                if (child == null)
                {
                    // Only children that are not of type T are searched recursively, and the first
                    // hit ends the whole search.
                    foundChild = FindChild<T>(childObject, childName);
                    if (foundChild != null)
                        break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    if (!(childObject is FrameworkElement frameworkElement && frameworkElement.Name == childName))
                        continue;
                    foundChild = (T)childObject;
                    break;
                }
                else
                {
                    foundChild = (T)childObject;
                    break;
                }
            }
            return foundChild;
        }
    }
}
