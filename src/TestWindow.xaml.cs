/*
 * Hosts a columns control and forwards input and path changes to it. Typed text filters the active
 * list, CurrentPath reads and writes the path of the columns, and EjectDrive shuts the application
 * down shortly after a drive under the current path is ejected. AdornDialog shows one element at a
 * time in the tempholder grid. SwitchToWindow brings the window forward, either directly through
 * SetForegroundWindow or by taking the active window from windowManager as its owner. SetWindowRef
 * must run before SwitchToWindow is called without force, since windowManager is enumerated there.
 */
using Vanara.PInvoke;
using System;
using System.Linq;
using Melratra;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace Melratra
{
    public partial class TestWindow : SourceChord.FluentWPF.AcrylicWindow
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetWindowRef(WindowManager r)
        {
            windowManager = r;
        }

        /// <summary>
        /// Null until SetWindowRef assigns it.
        /// </summary>
        WindowManager windowManager;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public TestWindow()
        {
            InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Typed text goes to the active list of the columns only; with no active list the
            // input is dropped.
            columns.CurrentFilesListBox?.FilterByLetter(e.Text);
        }





        [MethodImpl(MethodImplOptions.NoInlining)]
        void Columns_Loaded(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Columns_Unloaded(object sender, RoutedEventArgs e)
        {
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Main_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the window's Cursor after a right click restores the default cursor
            // behaviour.
            this.Cursor = null;
        }

        /// <summary>
        /// Being async void, the method returns to its caller at the first await, so the caller
        /// cannot await the shutdown or catch its exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async void EjectDrive(string drive)
        {
            bool close = false;

            // Only a path that contains '^' and lies on the ejected drive closes the window, as the
            // program closes the tabs that show an ejected drive; for any other path the window
            // stays open.
            if (CurrentPath.Item2.Contains("^") && CurrentPath.Item2.StartsWith(drive))
            {
                close = true;
            }
           
            if(close)
            {
                // The message includes the current local time.
                MyEventAggregator.InfoMessage($"{drive} was ejected successfully. This windows is now closing {DateTime.Now.ToString()}");

                // The delay does not block the UI thread, so the window stays responsive for the
                // five seconds before shutdown.
                await Task.Delay(5000);

                // Ends the whole application, not just this window.
                Application.Current.Shutdown();
            }
        }


        #region dependency property
        /// <summary>
        /// The callback only fires when SetValue is used. The CLR wrapper below reads and writes
        /// the path of the columns directly and bypasses the property system.
        /// </summary>
        public static readonly DependencyProperty CurrentPathProperty =
           DependencyProperty.Register(nameof(CurrentPath), typeof(Tuple<string,string>), typeof(TestWindow), new PropertyMetadata(PathPropertyChanged));

        public Tuple<string, string> CurrentPath
        {

            // Throws when the columns show no path, because CurrentPath is dereferenced without a
            // null check. Both items hold the path.
            get { return new Tuple<string, string>(columns.CurrentPath.path, columns.CurrentPath.path); }
            // Only Item2 is used to build the new SharedPath; Item1 is ignored, and a null value
            // throws.
            set { columns.CurrentPath = new SharedPath(value.Item2); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Any object that is not a TestWindow yields null here, which the null-conditional
            // access below passes on.
            TestWindow test = d as TestWindow;
            // Boxed tuples are compared by reference, so equal strings in a new tuple still count
            // as a change.
            if (e.NewValue != e.OldValue)
            {
                
                try
                {
                    var testTab = test?.columns;

                    var pane =testTab?.CurrentPath;

                    // Throws a NullReferenceException when the window or the path of its columns
                    // is missing, since pane is dereferenced without a null check; the catch block
                    // rethrows it unchanged.
                    if (pane.path == null)
                        return;
                }
                catch (Exception)
                {
                    throw;
                }
                    
            }
        }
        #endregion dependency property


        #region WindowEvents

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SwitchToWindow_Click(object sender, RoutedEventArgs e)
        {
            // Calls SwitchToWindow without force, so windowManager must already be set.
            this.SwitchToWindow();
        }

        #endregion WindowEvents


        #region CommandBinding
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RestoreWindow(object sender, ExecutedRoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }




        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NewFile(object sender, ExecutedRoutedEventArgs e)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NewFolder(object sender, ExecutedRoutedEventArgs e)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NewShortcut(object sender, ExecutedRoutedEventArgs e)
        {
        }






        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CloseWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // The close command is always enabled.
            e.CanExecute = true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Run(object sender, ExecutedRoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ObControl_PopRightClick(object sender, ExecutedRoutedEventArgs e)
        {
            // The right-click command opens the home menu by calling its click handler with this
            // window as sender.
            HomeMenu_Clicked(this, new RoutedEventArgs());
        }

        #endregion

        #region dialogStack

        
        /// <summary>
        /// Shows the given element in the dialog holder grid, replacing its previous content.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="message"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AdornDialog(UIElement element, string message = null)
        {
            
            // Clearing first keeps at most one element in the holder, so a second call replaces
            // the first dialog.
            tempholder.Children.Clear();

            tempholder.Children.Add(element);
            tempholder.Visibility = Visibility.Visible;
        }

        

        /// <summary>
        /// Hides the dialog holder grid and removes the element shown by AdornDialog.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AdornDialogRemove()
        {
            // Hides the holder before emptying it; calling this with nothing shown has no further
            // effect.
            tempholder.Visibility = Visibility.Collapsed;
            tempholder.Children.Clear();
        }

        #endregion dialogStack


        #region flash

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SwitchToWindow(bool force = false)
        {
            if (force)
            {
                // Handle is zero until the window has been shown; this path skips all opacity and
                // owner handling and always returns true.
                User32.SetForegroundWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                return true;
            }


            // At or below 0.9 opacity the window counts as faded.
            if (this.Opacity <= 0.9)
                DispatcherTimer_Tick(null, null);

            // Every managed window at or below 0.9 opacity becomes fully opaque, for example 0.5
            // goes to 1, while 0.95 is left as it is.
            foreach (Window item in windowManager)
            {
                if (item.Opacity <= 0.9)
                {
                    item.Opacity = 1;
                }
            }


            // The first active managed window becomes this window's owner, centred on it, and the
            // method returns false without calling Activate.
            foreach (Window item in windowManager)
            {
                if (item.IsActive)
                {
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                    this.Owner = item;

                    this.Opacity = 1;
                    return false;
                }
            }


            // With no active managed window, the window loses any owner and is activated directly;
            // WindowStartupLocation only affects a window that has not yet been shown.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            this.Owner = null;


            this.Opacity = 1;

            this.Activate();


            return true;
        }




        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FSWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception from the Win32 calls is shown in a message box instead of leaving the
            // Loaded handler.
            try
            {

                User32.GetWindowRect(User32.GetForegroundWindow(), out RECT rect);

            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FSWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Drops the owner link that SwitchToWindow may have set before the window closes.
            this.Owner = null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Adorner1_Loaded(object sender, RoutedEventArgs e)
        {
        }

        

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Adorner_Close(object sender, EventArgs e)
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GridSplitter_DragDelta(int delta = 0)
        {
            
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AdornByFlash(UIElement element, UIElement element2 = null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AdornByFlashRemove()
        {
        }

        #endregion flash
    }
}
