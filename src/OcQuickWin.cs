/*
 * Runs a window that shrinks to a thin, always-on-top strip, and can drop a panel called the
 * roletna down from that strip to host a path editor. Three dependency properties carry the state.
 * IsCollapsed sets the window height and Topmost, RoletnaState sizes the roletna and wires the
 * editor's response, and ShowCloseButton opens a close popup. Mouse handlers toggle, drag and
 * resize the window, while touch handlers step through TouchStages, turn a downward drag into a
 * live roletna height and snap to Collapsed or Expanded when the touch leaves. The browser object
 * is built in OnContentRendered, so collapsing the roletna relies on that having run.
 */
using Melratra.TallWin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for OcQuickWin.xaml
    /// </summary>
    public partial class OcQuickWin : OCWinBase
    {
        /// <summary>
        /// Values:
        /// Collapsed: collapsed and don't show roletna
        /// Custom: You can set the height of the roletna manually
        /// Expanded: Show the roletna and expand the height
        /// </summary>
        public enum RoletnaStates
        {
            /// <summary>
            /// Collapsed is the first member, so it is the default of RoletnaStateProperty;
            /// assigning it to a window still at that default raises no change callback.
            /// </summary>
            Collapsed,
            Custom,
            Expanded
        }

        /// <summary>
        /// Values:
        /// None
        /// ExpandingWin: The window is expanding
        /// ExpandingStart: The user started expanding, could be either window or roletna
        /// ExpandingThing: The user has decided to expand the roletna
        /// </summary>
        private enum TouchStages
        {
            /// <summary>
            /// Every path through OnTouchLeave leaves the stage here, so each gesture starts fresh.
            /// </summary>
            None,
            ExpandingWin,
            ExpandingStart,
            ExpandingThing
        };

        /// <summary>
        /// Used with WM_SYSCOMMAND to hand a left or right edge resize to the system sizing loop.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Frees the mouse capture left from a resize press.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        /// <summary>
        /// Its change callback sets the window height and Topmost together, so Topmost is on
        /// exactly while collapsed.
        /// </summary>
        public static readonly DependencyProperty IsCollapsedProperty =
           DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(OcQuickWin),
               new PropertyMetadata(OnIsCollapsedChanged));

        /// <summary>
        /// A change runs RoletnaExpand, RoletnaCollapse or the Custom setup; setting the value it
        /// already holds runs nothing.
        /// </summary>
        public static readonly DependencyProperty RoletnaStateProperty =
           DependencyProperty.Register("RoletnaState", typeof(RoletnaStates), typeof(OcQuickWin),
               new PropertyMetadata(OnRoletnaStateChanged));

        /// <summary>
        /// Only a change to true opens a popup; Pop_Closed sets it back to false so the next true
        /// is again a change.
        /// </summary>
        public static readonly DependencyProperty ShowCloseButtonProperty =
           DependencyProperty.Register("ShowCloseButton", typeof(bool), typeof(OcQuickWin),
               new PropertyMetadata(OnShowCloseButton));

        /// <summary>
        /// Height of the collapsed window in device-independent units, and also the height of the
        /// top strip that touch handling treats as the start zone.
        /// </summary>
        internal const double COLLAPSED_HEIGHT = 8;

        /// <summary>
        /// SC_SIZE plus a WMSZ edge code forms the wParam of a sizing system command, e.g. 0xF000 +
        /// 2 sizes from the right edge.
        /// </summary>
        private const int SC_SIZE = 0xF000;

        private const int WMSZ_LEFT = 1;

        private const int WMSZ_RIGHT = 2;

        /// <summary>
        /// COLLAPSED_HEIGHT in physical pixels for the window's DPI, computed once the source
        /// exists.
        /// </summary>
        private int _collapsedHeightPx;

        /// <summary>
        /// Stopwatch time in milliseconds of the previous roletna touch sample, used to get the
        /// time step.
        /// </summary>
        private long _msPrev = 0;

        /// <summary>
        /// Stage of the current touch gesture, advanced by OnTouchMove and RoletnaButton_TouchDown
        /// and reset in OnTouchLeave.
        /// </summary>
        private TouchStages _touchStage = TouchStages.None;

        /// <summary>
        /// Half of this is added to the touch-derived roletna height.
        /// </summary>
        private double GRIPPER_HEIGHT = 32;

        /// <summary>
        /// Width of the touch zone at the right end of the strip that opens the close popup; it
        /// also sets the popup width and the collapse exclusion in OnTouchLeave.
        /// </summary>
        private double CLOSE_BTN_WIDTH = 42;

        /// <summary>
        /// On touch release, a roletna within this distance of zero or of the window height snaps
        /// to Collapsed or Expanded.
        /// </summary>
        private double COLLAPSING_THRESHOLD = 64;

        /// <summary>
        /// Touches within this width plus 10 of the left edge are left to the mover.
        /// </summary>
        private double MOVER_WIDTH = 40;

        /// <summary>
        /// Kept so the message hook can be removed on close.
        /// </summary>
        private HwndSource _hwndSource;

        /// <summary>
        /// Previous and current acceleration and velocity of the touch point, in units per second;
        /// all are zeroed when the gesture ends.
        /// </summary>
        private Vector _a0 = new Vector(0, 0);

        private Vector _a1;

        private Vector _v0 = new Vector(0, 0);

        private Vector _v1 = new Vector(0, 0);

        private Stopwatch _windowStopwatch;

        /// <summary>
        /// Last touch position; a Y of zero marks that no sample has been recorded yet.
        /// </summary>
        private Vector posPrev = new Vector(0, 0);

        /// <summary>
        /// Offset applied on the previous sample, averaged with the new one to smooth the height.
        /// </summary>
        private Vector addPrev = new Vector(0, 0);

        /// <summary>
        /// Velocities of the current roletna drag; OnTouchLeave averages the newest five.
        /// </summary>
        private List<Vector> vList = new List<Vector>();

        int tempPathEditResponseCount = 0;

        /// <summary>
        /// X where the left button went down on the strip; a move more than 2 units away from it
        /// starts a window drag.
        /// </summary>
        private double _mouseDownX = 0;

        public OcQuickWin()
        {
            InitializeComponent();

            OCWinType = OCWinTypes.QuickWin;

            WindowName = "QWindow";
            // The stopwatch runs for the window's life and supplies the timestamps for touch
            // velocity.
            _windowStopwatch = new Stopwatch();
            _windowStopwatch.Start();

            // Restores the last path from settings, else uses a backslash path.
            if (string.IsNullOrEmpty(Melratra.Properties.Settings.Default.QWinLastPath))
            {
                CurrentPath = new SharedPath("\\", false);
            }
            else
            {
                CurrentPath = new SharedPath(Melratra.Properties.Settings.Default.QWinLastPath, false);
            }
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // Collapses the window and the roletna when focus moves to a window that is not one of
            // the app's own, if the setting allows.
            if (Melratra.Properties.Settings.Default.QWCollapseOnLostFocus)
            {
                if (!HelperWindow.IsActiveWindowAnyOfOCWindowsV2())
                {
                    IsCollapsed = true;
                    RoletnaState = RoletnaStates.Collapsed;
                }
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            _ocWindowProperties.Name = WindowName;

            // At 1.5 pixels per DIP, 8 becomes 12 px; the cast drops any fraction.
            _collapsedHeightPx = (int)(COLLAPSED_HEIGHT * VisualTreeHelper.GetDpi(this).PixelsPerDip);

            _hwndSource = (HwndSource)PresentationSource.FromVisual(this);
            // The HwndSource exists only from this point on, so the message hook is attached here.
            _hwndSource.AddHook(new HwndSourceHook(Sizer.WndProcDocked));
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            FixWindowSize();
            // From here _browsers is set, which RoletnaCollapse needs to restore focus.
            _browsers = new QuickWinBrowser(_ocWindowProperties, columnsSingle);
            _windowCommandCenter = new WindowCommandCenter(this, _browsers);
        }

        private void FixWindowSize()
        {
            Sizer.FixWindowSize(_ocWindowProperties.Handle);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Guards against a window closed before its source was created.
            if (_hwndSource != null)
            {
                _hwndSource.RemoveHook(new HwndSourceHook(Sizer.WndProcDocked));
            }
        }

        #region IsCollapsed

        public bool IsCollapsed
        {
            get { return (bool)GetValue(IsCollapsedProperty); }
            set { SetValue(IsCollapsedProperty, value); }
        }

        private static void OnIsCollapsedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OcQuickWin win = (OcQuickWin)d;
            // Collapsing sets the height to COLLAPSED_HEIGHT; expanding lets Sizer restore the
            // window size.
            if ((bool)e.NewValue)
            {
                win.Height = COLLAPSED_HEIGHT;
            }
            else
            {
                win.FixWindowSize();
            }
            win.Topmost = (bool)e.NewValue;
        }

        #endregion IsCollapsed

        #region DragDrop

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            // Dragging data over the collapsed strip expands the window.
            if (IsCollapsed)
            {
                IsCollapsed = false;
            }
        }

        #endregion DragDrop

        #region Mouse logic

        /// <summary>
        /// Handles mostly resizing logic
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Resizer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            {
                if (sender is FrameworkElement el)
                {
                    // The element's Tag string picks the edge, and any other tag does nothing; the
                    // sizing command starts the system resize loop as if that border were dragged.
                    if (el.Tag?.ToString() == "RightResizer")
                    {
                        SendMessage(_ocWindowProperties.Handle, (uint)WindowMessage.WM_SYSCOMMAND, (IntPtr)(SC_SIZE + WMSZ_RIGHT), IntPtr.Zero);
                    }
                    else if (el.Tag?.ToString() == "LeftResizer")
                    {
                        SendMessage(_ocWindowProperties.Handle, (uint)WindowMessage.WM_SYSCOMMAND, (IntPtr)(SC_SIZE + WMSZ_LEFT), IntPtr.Zero);
                    }
                }
            }
        }

        public void Resizer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseCapture();
        }

        private void Mover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer down, so the exception is ignored.
            try
            {
                DragMove();
            }
            catch
            {
            }
        }

        #endregion Mouse logic

        #region Touch logic

        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);

            // While the close popup is open, touch moves are consumed and do nothing else.
            if (ShowCloseButton)
            {
                e.Handled = true;
                return;
            }

            TouchPoint tp = e.GetTouchPoint(this);
            Point p = tp.Position;

            // If this is on the mover, do nothing
            if (p.X < MOVER_WIDTH + 10)
            {
                return;
            }

            if (p.Y < COLLAPSED_HEIGHT) // moving on the top strip
            {
                // meaning nothing happened before
                if (_touchStage == TouchStages.None)
                {
                    // if the user is on the close button...
                    if (p.X > ActualWidth - CLOSE_BTN_WIDTH)
                    {
                        if (!ShowCloseButton)
                        {
                            e.Handled = true;
                            ShowCloseButton = true;
                        }
                        return;
                    }
                    // A touch on the strip of a collapsed window only expands it; ExpandingWin
                    // keeps later moves of that touch from opening the roletna until the touch
                    // leaves.
                    if (IsCollapsed)
                    {
                        _touchStage = TouchStages.ExpandingWin;
                        IsCollapsed = false;
                        return;
                    }

                    // Otherwise the touch becomes ExpandingStart, which turns into a roletna drag
                    // once it moves below the strip.
                    if (_touchStage != TouchStages.ExpandingThing)
                    {
                        _touchStage = TouchStages.ExpandingStart;
                    }
                }
            }
            else // below the mover
            {
                /* Values:
                 * None
                 * ExpandingWin: The window is expanding
                 * ExpandingStart: The user started expanding, could be either window or roletna
                 * ExpandingThing: The user has decided to expand the roletna
                 */
                if (_touchStage == TouchStages.ExpandingStart)
                {
                    // Moving below the strip commits the gesture to the roletna.
                    _touchStage = TouchStages.ExpandingThing;
                }

                // expanding the roletna
                if (_touchStage == TouchStages.ExpandingThing)
                {
                    // Custom shows the editor and leaves its height to this handler.
                    RoletnaState = RoletnaStates.Custom;
                    Vector a2;
                    Vector s2;

                    Vector current = new Vector(p.X, p.Y);
                    // Time step in seconds since the last sample, capped at 0.5 s; a zero step
                    // becomes 1 s to avoid dividing by zero, and the first sample of the window's
                    // life hits the cap.
                    double dt = (_windowStopwatch.ElapsedMilliseconds - _msPrev) / 1000.0;
                    _msPrev = _windowStopwatch.ElapsedMilliseconds;
                    if (dt > 0.5)
                    {
                        dt = 0.5;
                    }
                    else if (dt == 0)
                    {
                        dt = 1;
                    }

                    if (current.Y == 0 && posPrev.Y == 0) return;

                    // The first sample of a drag only records the position.
                    if (posPrev.Y == 0)
                    {
                        posPrev = current;
                        return;
                    }

                    // Only vertical motion counts: a move with no Y change keeps the old velocity
                    // and height.
                    double diffY = (current - posPrev).Y;
                    if (diffY != 0)
                    {
                        // Example: 4 units down in 0.02 s gives _v1.Y = 200; with _v0.Y = 100,
                        // that is _a1.Y = 5000.
                        _v1 = (current - posPrev) / dt;
                        _a1 = (_v1 - _v0) / dt;

                        Vector a = (_a0 + _a1) / 2;
                        // Continuing the example: v2.Y = 300, a2.Y = 4 + 1 = 5, and with _a0.Y =
                        // 0, a.Y = 2500 and s2.Y = 5 + 6 + 0.5 = 11.5, so add.Y = 16.5.
                        Vector v2 = _v1 + _a1 * dt;
                        a2 = _v1 * dt + 0.5 * _a1 * Math.Pow(dt, 2);
                        s2 = a2 + v2 * dt + 0.5 * a * Math.Pow(dt, 2);

                        // The first velocity of a drag has no earlier one to compare with, so it
                        // sets no height.
                        if (_v0.Length == 0)
                        {
                            addPrev = new Vector(0, 0);
                        }
                        else
                        {
                            Vector add = a2 + s2;
                            // the smaller the movement is the smaller the a multiplier (0 if movement is 0px and 1 if movement is 30px or very fast, s2 + a2 (acceleration + displacement) is the force to apply so if calculated (0.5 * t * v = mass) F = m * a)
                            double a0 = Math.Min(1, (Math.Abs(current.Y - posPrev.Y) / 30));

                            // The weight is a0 squared: a 4 unit step gives about 0.018, so an
                            // offset of 16.5 (with an equal previous one) adds about 0.3 to the
                            // finger's Y, while steps of 30 or more apply the full offset.
                            double dh = current.Y + ((add.Y + addPrev.Y) / 2) * CubicIn(a0);

                            // if the resulting height is more than zero and is less than the height of the window (as if user tries to expand the roletna beyond the available window height - the ignore logic is done here) set the roletna height to match
                            if (dh > 0 && dh < Height)
                            {
                                Roletna.Height = dh + GRIPPER_HEIGHT / 2;
                            }
                            addPrev = add;
                        }
                    }

                    // These become the previous sample for the next move; the velocity is also
                    // kept for the release flick.
                    posPrev = current;
                    vList.Add(_v1);
                    _v0 = _v1;
                    _a0 = _a1;
                }
            }
        }

        private void RoletnaButton_TouchDown(object sender, TouchEventArgs e)
        {
            // Touching the roletna button starts a roletna drag directly, skipping the strip
            // stage.
            _touchStage = TouchStages.ExpandingThing;
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);

            // if touch stage is window expanding, reset it so you can re do it again
            if (_touchStage == TouchStages.ExpandingWin)
            {
                _touchStage = TouchStages.None;
                return;
            }

            TouchPoint tp = e.GetTouchPoint(this);

            // if user is trying to collapse 
            if (_touchStage == TouchStages.None || _touchStage == TouchStages.ExpandingStart)
            {
                // Example: on a 400-wide window, leaving within 4 units of the top at an X between
                // 40 and 348 collapses the window.
                if (tp.Position.Y <= 4)
                {
                    // and the user did not start at the first 40px
                    if (tp.Position.X > MOVER_WIDTH)
                    {
                        // and user did not finish near the close button
                        if (tp.Position.X < Width - CLOSE_BTN_WIDTH - 10)
                        {
                            IsCollapsed = true;
                            _touchStage = TouchStages.None;
                            return;
                        }
                    }
                }
            }

            // return if the window is not expanding from the roletna
            if (_touchStage != TouchStages.ExpandingThing && (_touchStage != TouchStages.ExpandingStart)) return;

            Vector v = new Vector();

            // Reversing puts the newest velocity first, so Take(5) averages the last five samples;
            // an empty list leaves v at zero.
            vList.Reverse();
            var vListNew = vList.Take(5).ToList();

            for (int i = 0; i < vListNew.Count; i++)
            {
                v += vListNew[i];
            }
            if (vListNew.Count > 0)
            {
                v /= vListNew.Count;
            }
            vList = new List<Vector>();
            _touchStage = TouchStages.None;

            // A flick faster than 500 units per second picks the state by direction, up collapsing
            // and down expanding; the height checks below override it when they apply.
            if (v.Y < -500)
            {
                RoletnaState = RoletnaStates.Collapsed;
            }
            else if (v.Y > 500)
            {
                RoletnaState = RoletnaStates.Expanded;
            }

            // Example: in a 400-high window a roletna under 64 collapses and one over 336 expands;
            // in between it keeps the state set above, which is Custom if there was no flick.
            if (Roletna.Height < COLLAPSING_THRESHOLD)
            {
                RoletnaState = RoletnaStates.Collapsed;
            }
            else if (Roletna.Height > Height - COLLAPSING_THRESHOLD)
            {
                RoletnaState = RoletnaStates.Expanded;
            }

            // Zeroing the motion values and posPrev makes the next drag begin with a sample that
            // only records its position.
            _a1 = new Vector(0, 0);
            _a0 = new Vector(0, 0);
            _v1 = new Vector(0, 0);
            _v0 = new Vector(0, 0);
            posPrev = new Vector(0, 0);
            addPrev = new Vector(0, 0);
        }

        private static double CubicIn(double t)
        {
            // Returns t squared, so small steps are damped more than in proportion: 0.5 gives
            // 0.25.
            return t * t;
        }

        #endregion Touch logic

        #region Roletna logic

        /// <summary>
        /// Values:
        /// Collapsed: collapsed and don't show roletna
        /// Custom: You can set the height of the roletna manually
        /// Expanded: Show the roletna and expand the height
        /// </summary>
        public RoletnaStates RoletnaState
        {
            get { return (RoletnaStates)GetValue(RoletnaStateProperty); }
            set { SetValue(RoletnaStateProperty, value); }
        }

        private static void OnRoletnaStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var win = d as OcQuickWin;
            if (win.RoletnaState == RoletnaStates.Expanded)
            {
                win.RoletnaExpand();
            }
            else if (win.RoletnaState == RoletnaStates.Collapsed)
            {
                win.RoletnaCollapse();
            }
            else if (win.RoletnaState == RoletnaStates.Custom)
            {
                // Custom shows the editor and listens for its response. Its height is set by the
                // touch handler.
                win.pathEdit2.Visibility = Visibility.Visible;
                // Removing before adding keeps a single subscription however often Custom is set.
                win.pathEdit2.response -= win.PathEditResponse;
                win.pathEdit2.response += win.PathEditResponse;
            }
        }

        /// <summary>
        /// Expands the roletna to the full window height and opens the path edit
        /// </summary>
        public void RoletnaExpand()
        {
            // Full window height; the editor gets the current path, or null when there is none.
            Roletna.Height = Height;
            pathEdit2.Visibility = Visibility.Visible;
            pathEdit2.SetPath(CurrentPath?.path);
            pathEdit2.SetFocusOnTextBox();
            // Subscribed on expand or custom and unsubscribed in RoletnaCollapse. The counter
            // tracks that balance.
            pathEdit2.response -= PathEditResponse;
            pathEdit2.response += PathEditResponse;
            tempPathEditResponseCount++;
        }

        internal override void OpenPathEdit(ColumnsUserControl cuc)
        {
            // Any request to open the path edit expands the roletna.
            RoletnaState = RoletnaStates.Expanded;
        }

        private void PathEditResponse(bool result, SharedPath path)
        {
            // The result flag is not read: any response moves to the given path, asks for focus on
            // its first item and collapses the roletna.
            path.postBindAction = PostBindActions.FocusFirst;
            CurrentPath = path;
            RoletnaState = RoletnaStates.Collapsed;
        }

        public void RoletnaCollapse()
        {
            // Zero height hides the panel; focus then returns to the current browser column, which
            // needs OnContentRendered to have run.
            Roletna.Height = 0;
            pathEdit2.Visibility = Visibility.Collapsed;
            pathEdit2.response -= PathEditResponse;
            tempPathEditResponseCount--;
            _browsers.CurrentCUCB.Focus();
        }

        #endregion Roletna logic

        private void RoletnaCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            RoletnaState = RoletnaStates.Collapsed;
        }

        private void Green_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse events promoted from touch or pen carry a StylusDevice and are ignored,
            // leaving touch to the touch handlers.
            if (e.StylusDevice != null) return;

            if (e.ChangedButton == MouseButton.Left)
            {
                Point mpos = Mouse.GetPosition(this);
                // A left press only records X for the drag test; the toggle happens in
                // Green_MouseUp.
                _mouseDownX = mpos.X;
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                // A right click expands the window if needed and toggles the roletna.
                if (IsCollapsed)
                {
                    IsCollapsed = false;
                }

                if (RoletnaState == RoletnaStates.Collapsed)
                {
                    RoletnaState = RoletnaStates.Expanded;
                }
                else
                {
                    RoletnaState = RoletnaStates.Collapsed;
                }
            }
        }

        private void Green_TouchDown(object sender, TouchEventArgs e)
        {
            // Handling the touch here keeps it from being promoted to mouse events on the strip.
            e.Handled = true;
        }

        private void Green_MouseMove(object sender, MouseEventArgs e)
        {
            // if the left button is pressed and the mouse moved more than 2px, the user intends to drag the window
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && e.StylusDevice == null)
            {
                try
                {
                    // Only horizontal distance is compared, e.g. a press at X 100 followed by a
                    // move to 103 starts the drag.
                    if (Math.Abs(Mouse.GetPosition(this).X - _mouseDownX) > 2)
                    {
                        DragMove();
                    }
                }
                catch { }
            }
        }

        private void Green_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clears the press position; a left release toggles the collapsed state, and
            // collapsing also closes the roletna.
            _mouseDownX = 0;

            if (e.ChangedButton == MouseButton.Left)
            {
                IsCollapsed = !IsCollapsed;
                if (IsCollapsed)
                {
                    RoletnaState = RoletnaStates.Collapsed;
                }
            }
        }

        #region CloseButton logic

        /// <summary>
        /// Show close button popup or not
        /// </summary>
        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        private static void OnShowCloseButton(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var win = d as OcQuickWin;
            // False needs no work, since the popup closes by itself and its Closed handler cleans
            // up.
            if (e.NewValue is bool isShow)
            {
                if (isShow) win.CreateClosePopup();
            }
        }

        private void CreateClosePopup()
        {
            Popup pop = new Popup();
            // The popup sits below the close button, raised by COLLAPSED_HEIGHT to overlap the
            // strip, and closes on a click outside because StaysOpen is false.
            pop.Placement = PlacementMode.Bottom;
            pop.PlacementTarget = CloseBtnBorder;

            Border border = new Border();
            border.MinHeight = 24;
            border.Width = CLOSE_BTN_WIDTH - 10;
            border.MouseUp += ClosePopupBorder_MouseUp;

            Button button = new Button();
            button.HorizontalContentAlignment = HorizontalAlignment.Center;
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            button.Click += CloseButtonActual_Click;
            button.MinHeight = 36;
            button.Style = FindResource("CloseBtnStyle") as Style;

            border.Child = button;
            pop.Child = border;
            pop.Closed += Pop_Closed;
            pop.StaysOpen = false;
            pop.VerticalOffset = -COLLAPSED_HEIGHT;

            pop.IsOpen = true;

            // Capturing the mouse on the border sends the release to ClosePopupBorder_MouseUp,
            // which frees the capture.
            border.CaptureMouse();
        }

        private void ClosePopupBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border)
            {
                border.ReleaseMouseCapture();
            }
        }

        private void Pop_Closed(object sender, EventArgs e)
        {
            var pop = sender as Popup;
            // Detaches each handler added in CreateClosePopup and clears ShowCloseButton, so touch
            // moves work again and a later true reopens the popup.
            pop.Closed -= Pop_Closed;
            var border = pop.Child as Border;
            border.MouseUp -= ClosePopupBorder_MouseUp;
            var but = border.Child as Button;
            but.Click -= CloseButtonActual_Click;
            ShowCloseButton = false;
        }

        private void CloseButtonActual_Click(object sender, RoutedEventArgs e)
        {
            // The popup button closes the window outright.
            Close();
        }

        #endregion CloseButton logic

        private void CloseBtnBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // work only on mouse, not on pen
            if (e.StylusDevice == null)
            {
                Close();
                return;
            }
            // Touch and pen get the popup first, so closing takes a second tap.
            CreateClosePopup();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
