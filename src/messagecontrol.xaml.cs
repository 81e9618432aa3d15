/*
 * Hosts the notification list in a collapsible panel whose height is animated. When loaded, it
 * binds the list to MyEventAggregator's collection, listens for additions and registers an Esc
 * command on the parent window; unloading undoes each of these. Each new non-"L" entry is written
 * to the Serilog log and then shown either in the main window title or by growing the panel one
 * row, up to two. A timer then collapses the panel after a delay that grows with message length.
 * Open and the arrow and minimize buttons switch between the full eight-row view and the collapsed
 * state, reusing one DoubleAnimation for every resize.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Serilog;

namespace Melratra
{
    public partial class MessageControl: UserControl
    {
        DoubleAnimation dblAnim;
        CommandBinding escCommand_binding;
        /// <summary>
        /// This is the height the panel must keep once the running animation ends, and 1 means
        /// collapsed.
        /// </summary>
        double FinalSize = 1; // Collapsed mode
        /// <summary>
        /// When false, the timed collapse started by a transient expand is skipped. Open clears
        /// this flag, and every transient expand sets it again.
        /// </summary>
        bool AutoCollapse = true;
        /// <summary>
        /// Each expand cancels this source, so the previous timer's delay throws
        /// TaskCanceledException instead of collapsing the panel.
        /// </summary>
        private CancellationTokenSource CollapseTokenSource;
        /// <summary>
        /// Each title notification cancels the previous one through this source, so only the newest
        /// message controls when the title is reset.
        /// </summary>
        private CancellationTokenSource TitleTokenSource;

        public MessageControl() {
            this.InitializeComponent();
            this.msgLB.SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Pixel);
            // The panel starts hidden and 1 pixel tall, the same height FinalSize uses for
            // collapsed mode.
            this.LBHolder.Visibility = Visibility.Collapsed;
            this.LBHolder.Height = 1;
        }

        void escCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e) {
            this.Close();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            this.msgLB.SetBinding(ListBox.ItemsSourceProperty, new Binding {
                Source = MyEventAggregator.Instance.MessageCollection
            });
            // enable the command when the window is opened
            MyEventAggregator.Instance.MessageCollection.CollectionChanged += MessageAggregator_CollectionChanged;
            // The Esc binding is added to the parent window, cast to OCWinBase. When the control
            // has no window, nothing is registered.
            escCommand_binding = new CommandBinding(WindowCommands.EscCommand);
            escCommand_binding.Executed += new ExecutedRoutedEventHandler(this.escCommand_binding_Executed);
            escCommand_binding.CanExecute += new CanExecuteRoutedEventHandler(EscCommand_binding_CanExecute);
            var parent = (OCWinBase)Window.GetWindow(sender as DependencyObject);
            parent?.CommandBindings.Add(escCommand_binding);

            // One animation is created here and reused by every expand and collapse, which
            // overwrite From, To and Duration each time.
            dblAnim = new DoubleAnimation();
            dblAnim.From = 1;
            dblAnim.To = 1;
            dblAnim.Completed += AnimationCompleted;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            try {
                BindingOperations.ClearBinding(msgLB, ListBox.ItemsSourceProperty);
                // Handlers are removed with new delegate instances, which still match the
                // subscribed ones because delegate equality compares target and method.
                MyEventAggregator.Instance.MessageCollection.CollectionChanged -= MessageAggregator_CollectionChanged;
                if (escCommand_binding != null) {
                    escCommand_binding.Executed -= new ExecutedRoutedEventHandler(this.escCommand_binding_Executed);
                    escCommand_binding.CanExecute -= new CanExecuteRoutedEventHandler(this.EscCommand_binding_CanExecute);
                }
                var parent = (OCWinBase)Window.GetWindow(sender as DependencyObject);
                parent?.CommandBindings.Remove(escCommand_binding);
                if (dblAnim != null) {
                    dblAnim.Completed -= AnimationCompleted;
                }
                CollapseTokenSource?.Dispose();
            } catch (Exception ex) {
                // A failure while detaching is logged and not rethrown.
                Log.Error(ex, "Unloading MessageControl");
            }
        }

        private void EscCommand_binding_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // CanExecute keeps its default of false while the control is not loaded.
            if (this.IsLoaded) {
                e.CanExecute = true;
            }
        }
        private void MessageAggregator_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (msgLB.Items.Count == 0) {
                return;
            }
            if (e.NewItems == null || e.NewItems.Count == 0) {
                return;
            }
            // Only the first added item is examined, because each Add on the collection raises its
            // own event.
            var item = (MessageEvent)e.NewItems[0];
            // Any failure in this notification path is swallowed, so adding an entry never throws
            // from this handler.
            try {
                // Long "L" entries stay silent here: there is no log line, no scroll and no
                // notification.
                if (item.MessageType != "L") {
                    Log.Information("MSG: " + item.Message);
                    var lastItem = msgLB.Items[msgLB.Items.Count - 1];
                    msgLB.ScrollIntoView(lastItem);
                    // A container exists only once the generator has created one for the item. If
                    // it has, that row's rendered height sizes the expansion; otherwise
                    // AnimationExpand falls back to one item height capped at 28.
                    var container = msgLB.ItemContainerGenerator.ContainerFromItem(lastItem) as ListBoxItem;
                    if (Properties.Settings.Default.ShowNotificationInTitleBar) {
                        _ = TitleNotify(item.Message);
                    } else if (container != null) {
                        // Count() over a string counts its characters, so the message length sets
                        // the auto-collapse delay.
                        AnimationExpand(item.Message.Count(), container.RenderSize.Height);
                    } else {
                        AnimationExpand(item.Message.Count());
                    }
                }
            } catch {

            }
        }
        async Task TitleNotify(string message) {
            TitleTokenSource?.Cancel();
            TitleTokenSource = new CancellationTokenSource();
            if (message.Length > 0) {
                try {
                    Window w = Application.Current.MainWindow;
                    w.Title = CenterTextWithSpaces(message);
                    // The title shows for 120 ms per character, so a 25-character message stays
                    // 3000 ms. If a newer notification cancels the token, the delay throws, the
                    // catch swallows it, and the title keeps the newer text.
                    await Task.Delay(120 * message.Length, TitleTokenSource.Token); //in milliseconds
                    w.Title = "Melratra ";
                } catch {

                }
            } else {
                // An empty message leaves the title alone and only shows the list's vertical
                // scrollbar.
                ScrollViewer.SetVerticalScrollBarVisibility(msgLB, ScrollBarVisibility.Visible);
            }
        }

        /// <summary>
        /// The text is prefixed, not centered: "Done" becomes "Melratra    ⬤  Done".
        /// </summary>
        private string CenterTextWithSpaces(string text) {
            text = "  ⬤  " + text;
            string title = "Melratra ";
            return title + " " + text;
        }

        // If letters are more than 0, given notification will autocollapse when timer ends
        void AnimationExpand(int letters = 0, double height = -1) {
            // Invoke returns once the async lambda reaches its first await, so callers never wait
            // for the auto-collapse delay.
            this.Dispatcher?.Invoke(new Action(async () => {
                try {
                    CollapseTokenSource?.Cancel();
                } catch { }
                CollapseTokenSource = new CancellationTokenSource();

                // Calculate the animation duration based on the final height
                TimeSpan defaultDuration = TimeSpan.FromMilliseconds(Properties.Settings.Default.AnimationDuration);
                // From a nearly collapsed panel the configured duration is used, while an already
                // open panel resizes in 10 ms.
                if (LBHolder.ActualHeight < 10) {
                    dblAnim.Duration = defaultDuration;
                } else {
                    dblAnim.Duration = new Duration(TimeSpan.FromMilliseconds(10));
                }


                // One row's height plus 3 pixels; for example, ItemHeight 20 gives 23.
                double itemHeight = MainSettings.Instance.ItemHeight + 2 + 1;


                dblAnim.From = LBHolder.ActualHeight;
                if (dblAnim.From < 1) {
                    dblAnim.From = 1;
                }

                // Transient mode grows the panel by one row, to at most two rows. Without a
                // container height the target is one row capped at 28; otherwise it is the current
                // height plus the new row's height. With itemHeight 23 and rows 22 tall, the
                // target is 23 from 1 and 45 from 23, while 67 from 45 is capped at 46.
                if (letters != 0) {
                    if (height == -1) {
                        dblAnim.To = itemHeight;
                        if (dblAnim.To > 28) {
                            dblAnim.To = 28;
                        };
                    } else {
                        dblAnim.To = height + dblAnim.From;
                    }
                    if (dblAnim.To > itemHeight * 2) {
                        dblAnim.To = itemHeight * 2;
                    }
                    msgLB.ItemTemplate = Resources["MessageEventSimple"] as DataTemplate;
                    HelperUI.RotateControl(btnMinimize, 0, 100);
                } else {
                    // The full view is eight rows, 184 pixels for itemHeight 23, and uses the
                    // extended template with the minimize button shown and rotated 180 degrees.
                    dblAnim.To = itemHeight * 8;
                    msgLB.ItemTemplate = Resources["MessageEventExtended"] as DataTemplate;
                    btnMinimize.Visibility = Visibility.Visible;
                    HelperUI.RotateControl(btnMinimize, 180, 100);
                }
                // With Stop, Height reverts to its base value after the animation, so
                // AnimationCompleted writes FinalSize into Height to keep the size.
                dblAnim.FillBehavior = FillBehavior.Stop;

                try {
                    if (msgLB.Items.Count > 0) {
                        object lastitem = msgLB.Items[msgLB.Items.Count - 1];
                        if (lastitem != null) {
                            msgLB.ScrollIntoView(lastitem);
                        }
                    }
                } catch (Exception e) {
                    Telemetry.TrackException(e);
                }

                // FinalSize is recorded before starting so AnimationCompleted knows the height to
                // keep.
                FinalSize = (double)dblAnim.To;
                if (Properties.Settings.Default.EnableAnimations) {
                    LBHolder.BeginAnimation(HeightProperty, dblAnim);
                } else {
                    LBHolder.Height = FinalSize;
                }
                LBHolder.Visibility = Visibility.Visible;

                // Start a timer to autocollapse
                if (letters != 0) {
                    AutoCollapse = true;
                    ScrollViewer.SetVerticalScrollBarVisibility(msgLB, ScrollBarVisibility.Disabled);
                    try {
                        // For example, 30 letters give 3600 ms, reduced to NotificationDuration if
                        // that is smaller.
                        int delay = Math.Min(120 * letters, Properties.Settings.Default.NotificationDuration);
                        await Task.Delay(delay, CollapseTokenSource.Token);
                        if (AutoCollapse) {
                            AnimationCollapse();
                        }
                    } catch (TaskCanceledException) {
                        // A newer expand has cancelled this one and now controls the panel, so
                        // this call does not collapse it.
                        return;
                    }
                } else {
                    // The full view keeps its scrollbar, and no timer is started.
                    ScrollViewer.SetVerticalScrollBarVisibility(msgLB, ScrollBarVisibility.Visible);
                }
            }));
        }
        void AnimationCollapse() {
            dblAnim.From = LBHolder.ActualHeight;
            dblAnim.To = 1;
            FinalSize = 1; // Collapsed mode
            // A collapse lasts at most 200 ms, however long the configured animation duration is.
            dblAnim.Duration = TimeSpan.FromMilliseconds(Math.Min(Properties.Settings.Default.AnimationDuration,200));
            if (!Properties.Settings.Default.EnableAnimations) {
                LBHolder.Height = FinalSize;
            } else {
                LBHolder.BeginAnimation(HeightProperty, dblAnim);
            }
        }
        void AnimationCompleted(object sender, EventArgs e) {
            LBHolder.Height = FinalSize;
            // A panel that ends below 5 pixels is hidden, which AnimationCollapse's target of 1
            // always meets.
            if (FinalSize < 5) {
                LBHolder.Visibility = Visibility.Collapsed;
            }
        }
        private void LBHolder_MouseEnter(object sender, MouseEventArgs e) {

        }

        public void Open() {
            // A panel taller than 40 is collapsed. A smaller one gets the full view with timed
            // collapse disabled.
            if (LBHolder.ActualHeight > 40) {
                AnimationCollapse();
                return;
            }
            AutoCollapse = false;
            ScrollViewer.SetVerticalScrollBarVisibility(msgLB, ScrollBarVisibility.Visible);
            AnimationExpand();
        }

        public void Close() {
            // Close does nothing when the panel is 15 pixels tall or less.
            if (LBHolder.ActualHeight > 15) {
                AnimationCollapse();
            }
        }
        private void LBHolder_MouseLeave(object sender, MouseEventArgs e) {
            // Leaving the panel collapses it only while it is under 35 pixels tall, so the full
            // view stays open.
            if (LBHolder.ActualHeight < 35) {
                AnimationCollapse();
            }
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e) {
            // Below 35 pixels the button opens the full view; otherwise it collapses the panel.
            if (LBHolder.ActualHeight < 35) {
                AnimationExpand();
                return;
            }
            AnimationCollapse();
        }

        private void ArrowUp_Clicked(object sender, RoutedEventArgs e) {
            this.Open();
        }
    }
}
