/*
 * Positions WPF dialogs over elements, animates rotations, and finds controls in the visual tree.
 * GetPositionOverElement takes an element's screen position in device pixels and converts it back
 * to 96-DPI WPF units using the scale of its window's monitor. It can also shift and widen the
 * rectangle by the app's ShadowThickness resource. The two PlaceDialogOverElement methods copy
 * that rectangle into a dialog's Left, Top and MinWidth and set its owner. The other helpers
 * rotate elements about their centre, search the visual tree depth-first by type and name, and
 * move Win32 keyboard focus into a popup's window.
 */
using Serilog;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Melratra
{
    class HelperUI
    {
        [DllImport("User32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        /// <summary>
        /// A new RotateTransform is installed on each call, replacing any earlier render transform.
        /// The 100 ms animation holds its final angle afterwards.
        /// </summary>
        public static void RotateControlFromTo(UIElement sender,int from,int to)
        {
           DoubleAnimation rotationAnimation = new DoubleAnimation(from, to, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
           RotateTransform rotationTransform = new RotateTransform();
            sender.RenderTransform = rotationTransform;
            sender.RenderTransformOrigin = new Point(0.5, 0.5);

            rotationTransform.BeginAnimation(RotateTransform.AngleProperty, rotationAnimation);
        }

        /// <summary>
        /// The duration is in milliseconds, and a value of zero or less sets the angle at once
        /// instead of animating. The sender must be a UIElement, or the first property access
        /// throws.
        /// </summary>
        public static void RotateControl(object sender, double to, double duration)
        {
            var element = sender as UIElement;
            RotateTransform rotationTransform = new RotateTransform();

            element.RenderTransform = rotationTransform;
            element.RenderTransformOrigin = new Point(0.5, 0.5);

            if (duration > 0)
            {
                double startpos = ((RotateTransform)element.RenderTransform).Angle;

                DoubleAnimation rotationAnimation = new DoubleAnimation(startpos, to, new Duration(TimeSpan.FromMilliseconds(duration)), FillBehavior.HoldEnd);
                ((RotateTransform)element.RenderTransform).BeginAnimation(RotateTransform.AngleProperty, rotationAnimation);
            }
            else
            {
                ((RotateTransform)element.RenderTransform).Angle = to;
            }
        }


        /// <summary>
        /// win may be a Window or any element inside one. The result is a zero-height rect whose
        /// Width is the element's render width, plus the shadow's left and right when
        /// includeShadowThickness is set. A non-Visual o gives an empty rect at 0,0.
        /// </summary>
        public static Rect GetPositionOverElement(object o, object win, bool includeShadowThickness = true)
        {


            Visual sender = o as Visual;
            if (sender != null)
            {
                Window window;
                if (win is Window)
                {
                    window = win as Window;
                }
                else {
                    window = Window.GetWindow(win as DependencyObject);
                }
                
                Point p;
                double elemWidth = ((UIElement)sender).RenderSize.Width;
                // Point relative to the screen...
                Point relative = sender.PointToScreen(new Point(0, 0));
                PresentationSource source = PresentationSource.FromVisual(window);

                // TransformToDevice.M11 is the device-pixel scale, so these values are the
                // monitor's DPI. At 150% scaling, M11 is 1.5 and dpiCorrectionX is 144, so a
                // screen X of 300 pixels maps to 300*96/144 = 200 units.
                double dpiCorrectionX = 96.0 * source.CompositionTarget.TransformToDevice.M11;
                double dpiCorrectionY = 96.0 * source.CompositionTarget.TransformToDevice.M22;
                Point MonitorDpiCorss = new Point(relative.X * 96 / dpiCorrectionX, relative.Y * 96 / dpiCorrectionY);


                p = new Point(MonitorDpiCorss.X, MonitorDpiCorss.Y);


               
                Point topLeftWindow = window.PointToScreen(new Point(0, 0));


                Point controltoLeft = ((Visual)o).TranslatePoint(new Point(0, 0), window);

                if (includeShadowThickness)
                {
                    // X and Y move up and left by the shadow. If the element is nearer the
                    // window's left edge than the shadow is wide, X moves back right by the
                    // difference. For example, with p.X 200, shadow.Left 10 and the element 4
                    // units from the window edge, x is 190 + 6 = 196. Results between -30 and 0
                    // are set to 1.
                    Thickness shadow = (Thickness)App.Current.Resources["ShadowThickness"];

                    var x= p.X - shadow.Left;
                    if (shadow.Left > controltoLeft.X) { 
                        x+= shadow.Left - controltoLeft.X;
                    }
                    if (x > -30 && x < 0)
                    {
                        x = 1;
                    }



                    p = new Point(x, p.Y - shadow.Top);
                    elemWidth = elemWidth + shadow.Left + shadow.Right;
                }

              

                return new Rect(p, new Size(elemWidth, 0));
            }
            return new Rect(0, 0, 0, 0);
        }

        /// <summary>
        /// Returns the horizontal device scale of win's presentation source, for example 1.5 at
        /// 150%. Any exception, such as PointToScreen on a visual with no presentation source,
        /// gives 1.
        /// </summary>
        public static double GetScreenScaleFromElementPosition(Window win, Visual myVisual)
        {
            try
            {
                Point relativePoint = myVisual.PointToScreen(new Point(0, 0));
                PresentationSource source = PresentationSource.FromVisual(win);
                var deviceToMatrix=  source.CompositionTarget.TransformToDevice;

                return  deviceToMatrix.M11;
            }
            catch
            {
            }
            return 1;

        }


        /// <summary>
        /// WindowStartupLocation must be Manual, or WPF would override the Left and Top set below
        /// when the dialog is shown.
        /// </summary>
        public static void PlaceDialogOverElement(Window winOwner, Window dialog, object o, bool includeShadowThickness = true)
        {   
            dialog.WindowStartupLocation = WindowStartupLocation.Manual;

             Rect dialogRect= GetPositionOverElement(o, winOwner, includeShadowThickness);
            dialog.Left = dialogRect.X;
            dialog.Top = dialogRect.Y;
            dialog.MinWidth = dialogRect.Width;
            dialog.Owner = winOwner;
        }

        public static void PlaceDialogOverElementFixY(Window winOwner, Window dialog, object o, bool includeShadowThickness = true)
        {

            dialog.WindowStartupLocation = WindowStartupLocation.Manual;

            Rect dialogRect = GetPositionOverElement(o, winOwner, includeShadowThickness);
            dialog.Left = dialogRect.X;
            dialog.Top = dialogRect.Y;
            // The FixY variant keeps the dialog's top edge from going above the owner window's top
            // edge.
            if (dialog.Top < winOwner.Top) { 
                dialog.Top = winOwner.Top;
            }
            dialog.MinWidth = dialogRect.Width;
            dialog.Owner = winOwner;
        }

        /// <summary>
        /// Searches depth-first. A child that is not a T is searched recursively. A T child is
        /// returned when childName is empty or its FrameworkElement Name matches; a T child with
        /// another name is skipped without searching inside it. A null parent, or no match, gives
        /// null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {

            if (parent == null)
            {
                return null;
            }
            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                T childType = child as T;
                if (childType == null)
                {
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null)
                    {
                        break;
                    }
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                    else
                        continue;
                }
                else {
                    foundChild = (T)child;
                    break;
                }
            }
            return foundChild;
        }

        /// <summary>
        /// A popup's child is hosted in its own HwndSource, whose window handle is returned. A
        /// popup without a child gives IntPtr.Zero. A closed popup can yield a null source, and the
        /// resulting exception is caught by SetFocusToPopup.
        /// </summary>
        private static IntPtr GetHwnd(Popup popup)
        {
            if (popup.Child != null)
            {
                HwndSource source = (HwndSource)PresentationSource.FromVisual(popup.Child);
                return source.Handle;
            }
            return IntPtr.Zero;
        }

        internal static void SetFocusToPopup(System.Windows.Controls.Primitives.Popup popup)
        {

            try
            {
                IntPtr hwnd = GetHwnd(popup);
                if (hwnd != IntPtr.Zero)
                {
                    // Win32 SetFocus gives keyboard focus to the popup's own window handle.
                    SetFocus(hwnd);
                }
            }
            catch (Exception)
            {
                Log.Error("Couldn't focus popup element; something is blocking it");
            }
        }
    }
}
