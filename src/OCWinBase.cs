/*
 * Base WPF window for the program's explorer windows. It picks an acrylic, Mica or modern style at
 * init, loads or creates saved placement once the native handle exists, and, for the multipanel
 * type, builds the browser holder and command center after content has rendered. A native message
 * hook changes activation, title-bar double-click and non-client sizing behaviour. The CurrentPath
 * dependency property drives the title, history and recent folders, and the first value also opens
 * any startup path. Automation properties let outside callers navigate the window; closing either
 * hides the window to the tray or saves state, and Unloaded then releases subscriptions.
 */
using Alphaleonis.Win32.Filesystem;
using JamSoftware.ShellContextMenu;
using ModernWpf.Controls;
using ModernWpf.Controls.Primitives;
using Melratra.Helpers;
using Melratra.V4;
using Serilog;
using SourceChord.FluentWPF;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Vanara.PInvoke;

namespace Melratra
{
  /// <summary>
  /// Subclasses extend it through the virtual CleanupChild, SaveStateChild and
  /// RefreshEverythingChild hooks and through OpenPathEdit; the theme handler checks for the
  /// OCWindow and OcWinS types by name.
  /// </summary>
  public class OCWinBase : System.Windows.Window, INotifyPropertyChanged
  {
    /// <summary>
    /// Per-window placement and layout settings, which also carry the native handle; later code
    /// reads Handle and WinType from here rather than querying the window again.
    /// </summary>
    internal OCWindowProperties _ocWindowProperties;
    private DateTime _windowInitTime;
    /// <summary>
    /// Set only in OnClosing after SaveState has run; SaveState refuses to run once it is true, and
    /// Unloaded does its cleanup only when it is true, so a window hidden to the tray keeps its
    /// subscriptions.
    /// </summary>
    internal bool _isClosing;
    private bool _hideDefaultWindowTitlebarButtons;
    internal WindowCommandCenter _windowCommandCenter;
    /// <summary>
    /// Path handed in from the command line; OnPathChanged opens it in a new tab the first time
    /// CurrentPath gets a value, then clears it so it is used once.
    /// </summary>
    internal string _startupPathFromArgsToOpen;
    /// <summary>
    /// Stays null until CreatePopupAnchor runs; GetPopupAnchorOnMousePosition returns null until
    /// then.
    /// </summary>
    internal FrameworkElement PopupAnchor;
    internal MessageControl _messageControl;

    private bool isCustomPropStoreSet;
    private Throttler refreshThrottle;
    private AdornerPopup _adornerpopup;
    private AdornerItem _adornerItem;

    internal OCWinTypes OCWinType { get; set; }
    public IBrowserManager _browsers { get; set; }

    public OCWinBase()
    {
      // Loaded is used instead of the constructor so the theme subscription starts only once the
      // window is actually in use.
      Loaded += OCWinBase_Loaded;
    }

    private void OCWinBase_Loaded(object sender, RoutedEventArgs e)
    {
      // Detached at once so a second Loaded event cannot add the theme handler twice.
      Loaded -= OCWinBase_Loaded;
      Unloaded += OCWinBase_Unloaded;
      Themer.ThemeChanged += Themer_ThemeChanged;
    }

    private void OCWinBase_Unloaded(object sender, RoutedEventArgs e)
    {
      // Unloaded also fires while the window is hidden to the tray or its content is swapped;
      // cleanup waits for a real close so the window can be shown again with its handlers intact.
      if (!_isClosing) return;

      Unloaded -= OCWinBase_Unloaded;
      _windowCommandCenter?.Cleanup();
      CleanupChild();
      Themer.ThemeChanged -= Themer_ThemeChanged;
    }

    internal void CleanupBrowsers() => _browsers?.CleanupLayouts();
    /// <summary>
    /// Empty by default; subclasses free their own resources here, called from Unloaded after the
    /// command center is cleaned up.
    /// </summary>
    internal virtual void CleanupChild() { }

    /// <summary>
    /// Records the init time used for the render-time log in OnContentRendered and sets WindowName,
    /// which placement loading and saving use as the key.
    /// </summary>
    public void InitBaseWindowStyle(string windowname)
    {
      Log.Information("Initializing OC Window");
      _windowInitTime = DateTime.Now;
      WindowName = windowname;

      if (Properties.Settings.Default.UseAcrylic)
      {
        System.Version version = Environment.OSVersion.Version;
        // Acrylic is applied only on OS major versions above 6 with a build below 22000; other
        // systems with UseAcrylic set get a transparent background and a Mica style instead.
        if (version.Major > 6 && version.Build < 22000)
        {
          AcrylicWindow.SetEnabled(this, true);
          AcrylicWindow.SetExtendViewIntoTitleBar(this, true);
          Style = (Style)Application.Current.Resources["AcrylicWindowStyle2"];
        }
        else
        {
          // A transparent background lets the system backdrop show through the Mica styles.
          Background = new SolidColorBrush(Colors.Transparent);
          if (Properties.Settings.Default.ReplaceTitleBarButtons)
          {
            Style = (Style)Application.Current.Resources["MicaWindowStyle2"];
            _hideDefaultWindowTitlebarButtons = true; // throws exception if WH_EX_TOOLWINDOW is applied before init is finished
          }
          else
            Style = (Style)Application.Current.Resources["MicaWindowStyle"];
        }
      }
      else
      {
        // Without acrylic, the ModernWpf title bar is extended into the client area and its back
        // button runs the previous-path command.
        TitleBar.SetExtendViewIntoTitleBar(this, true);
        TitleBar.AddBackRequestedHandler(this, backReqHandler);
        // Makes main window show with Mica in windows 11
        WindowHelper.SetUseModernWindowStyle(this, true);

        Brush b = (Brush)Application.Current.Resources["MainBackgroundBrush"];

        Background = b;
      }

      UseLayoutRounding = Properties.Settings.Default.UseLayoutRounding ? true : false;

      Log.Information("OC Window initialized ");
    }

    private void backReqHandler(object sender, BackRequestedEventArgs e)
    {
      WindowCommands.OpenPathPreviousCommand.Execute(null, this);
    }

    /// <summary>
    /// Runs once the native handle exists, which is the earliest point where the message hook, Mica
    /// attributes and placement can be applied.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
      base.OnSourceInitialized(e);
      var hwndSource = (HwndSource)PresentationSource.FromVisual(this);
      // HookProc sees every message for this window from here on; OnClosing removes it again.
      hwndSource.AddHook(HookProc);
      var handle = new WindowInteropHelper(this).EnsureHandle();
      // A zero handle means no native window, so every handle-dependent step below is skipped.
      if (handle == IntPtr.Zero)
      {
        MessageBox.Show("Error creating a window, please report this to support@vendor.example explaining how it happened");
        return;
      }

      if (MicaHelper.ShouldApplyMica())
        MicaHelper.UpdateStyleAttributes(handle);

      // Properties may already be set by the caller, for example when a layout switch passes
      // existing settings; only when they are missing are they loaded by window name.
      if (_ocWindowProperties == null)
        _ocWindowProperties = WindowsPlacementManager.LoadSettingsForWindow(handle, WindowName);

      // The saved settings hold a handle from an earlier session, so it is replaced with the
      // current one.
      if (_ocWindowProperties != null)
        _ocWindowProperties.Handle = handle;

      // restore window position depending on type
      if (OCWinType == OCWinTypes.Multipanel || OCWinType == OCWinTypes.Single)
      {
        // Single and multipanel windows with no saved settings get defaults and are placed
        // relative to the main window; QuickWin gets defaults without that repositioning.
        if (_ocWindowProperties == null)
        {
          _ocWindowProperties = WindowsPlacementManager.CreateDefaultWindowSettings(handle, WindowName);
          HelperWindow.ResetWindowPositionToMain(this);
        }
        else WindowsPlacementManager.RestoreWindowPosition(ref _ocWindowProperties);
      }
      else if (OCWinType == OCWinTypes.QuickWin)
      {
        if (_ocWindowProperties == null)
          _ocWindowProperties = WindowsPlacementManager.CreateDefaultWindowSettings(handle, WindowName);
        else
          WindowsPlacementManager.RestoreWindowPosition(ref _ocWindowProperties);
      }
      // The window type is copied into the settings so saving and LayoutPopupClosed see what this
      // window actually is.
      _ocWindowProperties.WinType = OCWinType;

      // hides buttons in DWM
      try
      {
        // The flag is set in InitBaseWindowStyle and acted on only here, after the handle exists,
        // because applying the tool-window style earlier throws.
        if (_hideDefaultWindowTitlebarButtons)
          HelperWindow.HideDefaultWindowTitlebarButtons(handle);
      }
      catch (Exception ex) { Log.Error(ex.Message); }
    }

    protected override void OnContentRendered(EventArgs e)
    {
      base.OnContentRendered(e);

      // The multipanel browser holder is built only after content has rendered, and the command
      // center is created with it so commands have browsers to act on.
      if (OCWinType == OCWinTypes.Multipanel)
      {
        _browsers = new BrowserHolderViewMultipanel(_ocWindowProperties);
        _windowCommandCenter = new WindowCommandCenter(this, _browsers);
      }

      double time = (DateTime.Now - _windowInitTime).TotalSeconds;
      if (Properties.Settings.Default.LogDetailedMessages)
      {
        Log.Information("Window rendered in " + (int)(DateTime.Now - _windowInitTime).TotalMilliseconds + " ms");
        Log.Information("Window finished rendering at " + (int)(DateTime.Now - MainSettings.programStartTime).TotalMilliseconds + " ms");
      }

      try
      {
        // When taskbar grouping is disabled, the window gets its own taskbar identity keyed by
        // WindowName; an empty name leaves grouping unchanged.
        if (Properties.Settings.Default.DisableTaskbarGrouping && !string.IsNullOrWhiteSpace(WindowName))
        {
          HelperWindow.SetWindowSeparateIcon(this, _ocWindowProperties.Handle, WindowName);
          // Remembered so OnClosing clears the custom window properties that this call set.
          isCustomPropStoreSet = true;
          // Every named window except "Personal" also gets an overlay icon on its taskbar button.
          if (!string.IsNullOrWhiteSpace(WindowName) && WindowName != "Personal")
            HelperWindow.SetWindowIconOverlay(this, WindowName);
        }
      }
      catch (Exception ex) { Telemetry.TrackException(ex); }
    }

    #region Theming

    /// <summary>
    /// Acrylic windows keep their style brush; the rest pick up the new theme's MainBackgroundBrush
    /// and, where Mica applies, have the native style attributes refreshed for the current handle.
    /// </summary>
    private void Themer_ThemeChanged(object sender, EventArgs e)
    {
      if (!Properties.Settings.Default.UseAcrylic)
        Background = (Brush)Application.Current.Resources["MainBackgroundBrush"];

      if (MicaHelper.ShouldApplyMica() && _ocWindowProperties != null)
        MicaHelper.UpdateStyleAttributes(_ocWindowProperties.Handle);

      // The drives list is redrawn so it picks up the new theme's brushes.
      if (this is OCWindow win)
        win.driveslistbox?.InvalidateVisual();
      else if (this is OcWinS wins)
        wins.driveslistbox?.InvalidateVisual();
    }

    #endregion

    #region CurrentPath

    /// <summary>
    /// Time of the last title-bar double-click made while the window was in Normal state; HookProc
    /// compares later messages against it.
    /// </summary>
    private DateTime _lastMaximizedTime = DateTime.Now;
    /// <summary>
    /// Two-way binding, so a path change in the source updates the window and a path set on the
    /// window flows back to the source.
    /// </summary>
    internal void BindToCurrentPath(object source) => SetBinding(CurrentPathProperty, new Binding { Source = source, Path = new PropertyPath("CurrentPath"), Mode = BindingMode.TwoWay });
    internal SharedPath CurrentPath
    {
      get { return (SharedPath)GetValue(CurrentPathProperty); }
      set { SetValue(CurrentPathProperty, value); }
    }
    /// <summary>
    /// OnPathChanged runs on every change, including the first assignment, which it tells apart by
    /// a null OldValue.
    /// </summary>
    public static readonly DependencyProperty CurrentPathProperty =
      DependencyProperty.Register("CurrentPath", typeof(SharedPath), typeof(OCWinBase), new PropertyMetadata(OnPathChanged));

    /// <summary>
    /// Builds the title from an optional window-name prefix and the last path segment, records
    /// history and recent folders, and on the first path opens the startup path. Example: name
    /// "Work" with ShowWindowNameInTaskbar and path C:\Data\Docs gives the title "Work: Docs".
    /// </summary>
    private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
      var window = (OCWinBase)o;
      if (args.NewValue != null)
      {
        try
        {
          // The prefix is empty unless the setting is on and the window has a non-empty name.
          var titlePrefix = Properties.Settings.Default.ShowWindowNameInTaskbar && !string.IsNullOrEmpty(window._ocWindowProperties?.Name) ? window._ocWindowProperties?.Name + ": " : string.Empty;
          string newPath = ((SharedPath)args.NewValue).path;
          try
          {
            // For a drive root such as C:\ the file name is empty, so the full path becomes the
            // title instead.
            string dirName = Path.GetFileName(newPath);
            if (string.IsNullOrEmpty(dirName))
            {
              window.Title = titlePrefix + newPath;
              // The first path of a window, where OldValue is null, is not added to history unless
              // ClearHistoryOnClose is set.
              if (args.OldValue != null || Properties.Settings.Default.ClearHistoryOnClose)
              {
                PathsSingleton.Instance.AddPath(newPath, "History");
                PathsSingleton.Instance.InsertPathToRecentCol(newPath);
                window.AutomationRecentFolders = PathsSingleton.Instance.RecentFolders;
              }
            }
            else if (dirName == "%RecycleBin%")
              window.Title = titlePrefix + Properties.Resources.RecycleBin;
            else
            {
              window.Title = titlePrefix + dirName;
              if (args.OldValue != null || Properties.Settings.Default.ClearHistoryOnClose)
              {
                PathsSingleton.Instance.AddPath(newPath, "History");
                PathsSingleton.Instance.InsertPathToRecentCol(newPath);
                window.AutomationRecentFolders = PathsSingleton.Instance.RecentFolders;
              }
            }

            // The automation getter is updated after the title so external readers see the new
            // path; failures here are ignored.
            try { window.AutomationCurrentPathGet = newPath; } catch { }
          }
          catch { window.Title = titlePrefix + newPath; }
        }
        catch
        {
          window.Title = "Melratra";
        }
      }

      // Only the first path assignment, where OldValue is null, opens the startup path; the
      // command center is created here if OnContentRendered has not done so yet.
      if (args.OldValue == null && window._startupPathFromArgsToOpen != null)
      {
        if (window._windowCommandCenter == null)
          window._windowCommandCenter = new WindowCommandCenter(window, window._browsers);
        window._windowCommandCenter?.newTabCommand?.Execute(window._startupPathFromArgsToOpen, window);
        // Cleared after use so later path changes do not reopen it.
        window._startupPathFromArgsToOpen = null;
      }
    }

    /// <summary>
    /// With sel set, the path is turned into a path/file pair so the target can be selected inside
    /// its folder, and pathLocation is ignored.
    /// </summary>
    internal void OpenPath(string path, OpenPathLocations pathLocation, bool sel = false)
    {
      // Any pathLocation not listed in the switch does nothing.
      if (sel)
      {
        CurrentPath = cHelperFiles.ConvertPathToPathFilePairIncludeFolders(path);
        return;
      }

      switch (pathLocation)
      {
        case OpenPathLocations.ActivePane:
          CurrentPath = new(path, true);
          return;
        case OpenPathLocations.ActivePaneNewTab:
          _windowCommandCenter?.newTabCommand.Execute(path, this);
          return;
        case OpenPathLocations.InactivePaneNewTab:
          // Same command as ActivePaneNewTab; the "#" prefix on the argument is what marks this as
          // the inactive-pane case.
          _windowCommandCenter?.newTabCommand.Execute("#" + path, this);
          return;
        case OpenPathLocations.ActivePaneNewTabAndSwitch:
          _browsers?.CurrentBrowserViewTabs?.AddTabAndSelectCommand.Execute(path);
          return;
        case OpenPathLocations.Pane1:
          _browsers?.OpenInPane(1, path);
          return;
        case OpenPathLocations.Pane2:
          _browsers?.OpenInPane(2, path);
          return;
        case OpenPathLocations.Pane1NewTab:
          _browsers?.OpenInPane(1, path, true);
          return;
        case OpenPathLocations.Pane2NewTab:
          _browsers?.OpenInPane(2, path, true);
          return;
      }
    }
    #endregion

    #region Window Management

    /// <summary>
    /// Single and multipanel windows may hide to the tray instead of closing; QuickWin and other
    /// types go straight to the base close and state saving.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      if (OCWinType == OCWinTypes.Multipanel || OCWinType == OCWinTypes.Single)
      {
        if (!string.IsNullOrEmpty(_ocWindowProperties?.Name) && _ocWindowProperties?.Name != "temp")
          Properties.Settings.Default.LastOpenedWindow = _ocWindowProperties?.Name;
        // Tray-hiding needs both tray settings, this being the only open window, Ctrl not held and
        // the program not already terminating; holding Ctrl therefore forces a real close.
        if (Properties.Settings.Default.CloseToSystray && Properties.Settings.Default.HideLastWindow && WindowManager.Instance.IsOneWindowOpen() && !Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && !WindowManager.isTerminating)
        {
          string bodytext = Properties.Resources.DLG_ProgramRunningInBackground + Environment.NewLine + Properties.Resources.DLG_HowToCloseProgram;
          try
          {
            // The tray balloon is shown once: the flag is cleared and saved before showing it.
            if (Properties.Settings.Default.AskToCloseToSystray)
            {
              Properties.Settings.Default.AskToCloseToSystray = false;
              Properties.Settings.Default.Save();
              var balloon = new BalloonTipUC(bodytext, WindowManager.Instance.myNotifyIcon);
              WindowManager.Instance.myNotifyIcon.ShowCustomBalloon(balloon, PopupAnimation.Slide, 30000); //param = time in ms to keep open
            }
          }
          catch (Exception)
          {
            var mess = new SimpleMessageBox(bodytext, MessageBoxButton.OK);
            mess.ShowDialog();
          }
          // Cancelling and hiding keep the window alive; watchers are suspended and the thumbnail
          // database disconnected while it is hidden, and SaveState is not run.
          e.Cancel = true;
          Hide();
          _browsers?.SuspendAllWatchers();
          Log.Information("Window hidden");
          TelemetryCustom.Flush();
          ThumbsDb.Instance.Disconnect();
          return;
        }
        else if (isCustomPropStoreSet)
        {
          // Removes the taskbar properties set in OnContentRendered so they do not outlive the
          // window.
          try
          {
            HelperWindow.ClearWindowProperties(_ocWindowProperties.Handle);
          }
          catch (Exception ex) { Telemetry.TrackException(ex); }
        }
        // The message hook and back handler are detached before the window is destroyed; errors,
        // such as a missing presentation source, are ignored.
        try
        {
          ((HwndSource)PresentationSource.FromVisual(this)).RemoveHook(HookProc);
          TitleBar.RemoveBackRequestedHandler(this, backReqHandler);
        }
        catch { }
      }
      base.OnClosing(e);

      // State is saved before _isClosing is set, because SaveState returns early once the flag is
      // true.
      if (!e.Cancel)
      {
        SaveState();
        _isClosing = true;
      }

      // Ctrl+Close also asks the window manager to close the whole program, after this window has
      // handled its own close.
      if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
      {
        Log.Information("Program closing with Ctrl+Close");
        WindowManager.Instance.TryClose();
      }
      Log.Information("Window closed");
    }

    /// <summary>
    /// Skipped for windows not yet initialized or loaded, without settings, already closing, or
    /// named "temp"; otherwise subclass state, placement and tabs are saved in that order.
    /// </summary>
    internal void SaveState()
    {
      // A window that never finished loading has no reliable placement to save.
      if (!this.IsInitialized || !this.IsLoaded || _ocWindowProperties == null) return;
      if (_isClosing || WindowName == "temp") return;

      SaveStateChild();
      WindowsPlacementManager.Save(_ocWindowProperties, WindowName);
      _browsers?.SaveTabs();
      Log.Information("Window " + WindowName + " state saved");
    }

    protected virtual void SaveStateChild() { }

    #endregion

    #region Refreshing
    /// <summary>
    /// Drives are refreshed on every call, but clearing tasks and refreshing views goes through a
    /// throttler so repeated calls in quick succession do not refresh the views repeatedly.
    /// </summary>
    internal void RefreshEverything()
    {
      Log.Information("Manual refresh");
      // Holding Shift alone also clears the list of stuck drives before refreshing.
      if (Keyboard.Modifiers == ModifierKeys.Shift)
        DrivesManager.Instance.ClearListOfStuckDrives();
      DrivesManager.Instance.TryRefreshingDrives();
      // Created on first use with 3000 and reused, so throttling spans calls.
      refreshThrottle ??= new(3000);
      refreshThrottle.Throttle(() =>
      {
        FactorySTA.MyStaIcon.ClearTasks();
        _browsers?.RefreshAllViews();
      });
      DrivesManager.Instance.UpdateInfoOnAllDrives();

      RefreshEverythingChild();
    }

    internal virtual void RefreshEverythingChild() { }
    #endregion

    #region Misc Window
    internal virtual void OpenPathEdit(ColumnsUserControl cuc)
    {
      if (cuc != null)
        cuc.OpenEditPathPanel();
      else
        _browsers?.CurrentBrowserViewColumns?.OpenEditPathPanel();
    }
    /// <summary>
    /// With slideIn, calling it while this window is in the foreground slides it out, so the same
    /// call toggles it; otherwise the window is moved to the current virtual desktop when needed
    /// and slid in.
    /// </summary>
    public void SwitchToWindow(bool slideIn)
    {
      if (slideIn)
      {
        HWND? foreground = User32.GetForegroundWindow();
        // The cast lets the nullable handle from the settings compare with the foreground window;
        // if the settings are null the comparison fails and the window slides in.
        if (foreground == (HWND?)_ocWindowProperties?.Handle)
        {
          HelperWindow.SlideWindowOut(this);
          return;
        }
        try
        {
          var windowHandle = new WindowInteropHelper(this).EnsureHandle();
          var os = Environment.OSVersion;
          var v = os.Version;
          // Virtual desktops are used only on OS major versions above 6; failures are reported
          // only on major version 10.
          if (v.Major > 6)
            try
            {
              VirtualDesktopManager virtualDesktopManager = new();
              virtualDesktopManager.MoveWindowToCurrentDesktopIfNeeded(windowHandle);
            }

            catch (Exception ex)
            {
              if (v.Major == 10) Telemetry.TrackException(ex);
            }
        }
        catch { }

        HelperWindow.SlideWindowIn(this);
      }
      else
      {
        // Stays zero if EnsureHandle throws, which skips the foreground step below.
        IntPtr ownHandle = IntPtr.Zero;
        try
        {
          ownHandle = new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle();
          OperatingSystem os = Environment.OSVersion;
          Version v = os.Version;
          // Unless SwitchDesktopOnOpen is set, the window is moved to the current desktop instead.
          if (!Properties.Settings.Default.SwitchDesktopOnOpen)
            try
            {
              VirtualDesktopManager virtualDesktopManager = new();
              virtualDesktopManager.MoveWindowToCurrentDesktopIfNeeded(ownHandle);
            }
            catch (Exception ex)
            {
              if (v.Major == 10) Telemetry.TrackException(ex);
            }
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Virtual destop switch error");
        }

        // A window hidden to the tray is made visible again, and its views are refreshed at
        // Background priority so showing it is not delayed.
        if (this.Visibility == Visibility.Hidden)
        {
          this.Visibility = Visibility.Visible;
          this.Dispatcher?.BeginInvoke(new Action(() =>
          {
            _browsers?.RefreshAllViews();
          }), System.Windows.Threading.DispatcherPriority.Background, null);
        }
        if (ownHandle != IntPtr.Zero)
        {
          HelperWindow.BringToForeground(ownHandle);
          // Setting Topmost on and then off raises the window above others while leaving it
          // non-topmost afterwards.
          Topmost = true;
          Topmost = false;
        }
      }
    }

    public void Main_MouseRightButtonUp(object sender, MouseButtonEventArgs e) => JamShellContextMenu.Static_OpenContextMenu(e.OriginalSource);

    private RelayCommand runScriptCommand;
    public ICommand RunScriptCommand
    {
      // Created lazily once; it can always execute.
      get { return runScriptCommand ??= new RelayCommand((param) => RunScriptCommand_Execute(param), (param) => RunScriptCommand_CanExecute); }
    }
    /// <summary>
    /// Shortcuts are resolved to their target first, and an unresolvable shortcut does nothing.
    /// Example: run.lnk pointing to run.ps1 gives ".ps1", so RunScript2 is used when ScriptsV2 is
    /// on; a .txt or extensionless target uses RunScript.
    /// </summary>
    private void RunScriptCommand_Execute(object param)
    {
      string path = param.ToString();
      string ext = System.IO.Path.GetExtension(path);
      if (ext == ".lnk")
      {
        path = cHelperFiles.GetDestinationPathFromLnk(path);
        if (path == null) return;
        ext = System.IO.Path.GetExtension(path);
      }
      if (Properties.Settings.Default.ScriptsV2 && !string.IsNullOrEmpty(ext) && !ext.Equals(".txt", StringComparison.OrdinalIgnoreCase))
        RunScriptHelper.RunScript2(path, _browsers.CurrentFLB, _browsers.GetInactiveBrowserFlb());
      else
        RunScriptHelper.RunScript(path, _browsers.CurrentFLB, _browsers.GetInactiveBrowserFlb());
    }
    public bool RunScriptCommand_CanExecute => true;

    internal void ShowRunScriptMenu(object sender, ExecutedRoutedEventArgs e) => RunScriptHelper.CreateRunScriptContextMenu(this, e.OriginalSource as FrameworkElement);

    /// <summary>
    /// Does nothing when no custom icon path is set; a file that fails to load is reported and
    /// logged, and the current icon stays.
    /// </summary>
    internal void SetCustomIconPath()
    {
      try
      {
        if (!string.IsNullOrEmpty(Properties.Settings.Default.CustomIconPath))
        {
          ImageSource icon = ImageHelper.PngToImageSource(Properties.Settings.Default.CustomIconPath, true);
          Icon = icon;
        }
      }
      catch (Exception ex)
      {
        MyEventAggregator.LogError2("Error loading icon from the path set in CustomIconPath", "");
        Log.Error(ex.Message);
      }
    }

    internal void UpdateButton_Click(object sender, RoutedEventArgs e) => WindowManager.Instance.TryUpdate(false);

    #region Popup Anchor

    /// <summary>
    /// Builds a 1x1 element aligned top-left and not hit-testable, so moving its margin positions
    /// it and it never intercepts clicks.
    /// </summary>
    internal void CreatePopupAnchor()
    {
      PopupAnchor = new();
      PopupAnchor.Width = 1;
      PopupAnchor.Height = 1;
      PopupAnchor.IsHitTestVisible = false;
      PopupAnchor.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
      PopupAnchor.VerticalAlignment = System.Windows.VerticalAlignment.Top;
      PopupAnchor.Opacity = 0.02;
    }

    /// <summary>
    /// The mouse position relative to the window becomes the left and top margin, which places the
    /// anchor under the cursor because of its top-left alignment.
    /// </summary>
    internal FrameworkElement GetPopupAnchorOnMousePosition()
    {
      if (PopupAnchor != null)
      {
        var mouse = System.Windows.Input.Mouse.GetPosition(this);
        PopupAnchor.Margin = new Thickness(mouse.X, mouse.Y, 0, 0);
      }
      return PopupAnchor;
    }
    #endregion
    #endregion

    #region MessageControl
    /// <summary>
    /// Used by the resize grip to send a system command to this window's handle.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

    const Int32 WM_NCLBUTTONDBLCLK = 0x00A3;
    const int WM_MOUSEACTIVATE = 0x0021;
    const uint MA_ACTIVATE = 1;
    const uint MA_ACTIVATEANDEAT = 2;
    const uint MA_NOACTIVATE = 3;
    const uint MA_NOACTIVATEANDEAT = 4;
    const int WM_NCCALCSIZE = 0x0083;
    /// <summary>
    /// Window message hook added in OnSourceInitialized. Setting handled stops WPF and default
    /// processing for that message and makes the returned value the result.
    /// </summary>
    private IntPtr HookProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      // Every message except code 0xd is recorded in the ring buffer.
      if (msg != 0xd)
        cLog.MsgRingbuffer.Add(msg);

      switch (msg)
      {
        // With the setting on, a press of the primary mouse button over a ListBox returns
        // MA_NOACTIVATE, so a drag can start from an inactive window without activating it.
        case WM_MOUSEACTIVATE:
          if (Properties.Settings.Default.StartDragWithoutActivatingWindow)
          {
            // With swapped buttons the primary button is the right one, so the virtual key to
            // query is 2 instead of 1.
            int rightButton = User32.GetSystemMetrics(User32.SystemMetric.SM_SWAPBUTTON);
            int button = 1;
            if (rightButton == 1)
              button = 2;

            var ret = User32.GetAsyncKeyState(button);

            // Bit 1 means the button was pressed since the last query, and the high bit means it is
            // held down now. Either bit, or both, counts as a press.
            if ((ret & 0x8001) != 0)
            {
              // The hit test uses the current mouse position to find whether the press landed
              // inside a ListBox.
              Point mousePosition = System.Windows.Input.Mouse.GetPosition(this);
              IInputElement element = InputHitTest(mousePosition);
              ListBox obj = cHelper.FindAncestor<ListBox>((DependencyObject)element);
              if (obj != null)
              {

                handled = true;
                return (IntPtr)MA_NOACTIVATE;
              }
            }
            // Presses elsewhere, or no recent press, return MA_ACTIVATE without setting handled.
            return (IntPtr)MA_ACTIVATE;
          }
          break;
        // ToInt32 throws when lParam does not fit in 32 bits; such messages are marked handled and
        // logged rather than passed on.
        case 0x0084:
          try
          {
            int value = lParam.ToInt32();
          }
          catch (OverflowException)
          {
            handled = true;
            Log.Error("WM_NCHITTEST error caught");
          }
          break;
        // Only a double-click in Normal state, the one that maximizes, records the timestamp.
        case WM_NCLBUTTONDBLCLK:
          Console.WriteLine("titlebar double click  " + WindowState.ToString());
          if (WindowState == WindowState.Normal)
            _lastMaximizedTime = DateTime.Now;
          break;
        // A message with this code arriving within 1.5 seconds of that timestamp is swallowed.
        // Example: a double-click at 0 s blocks it at 1.2 s but not at 2 s.
        case 0x202:
          if ((DateTime.Now - _lastMaximizedTime) < TimeSpan.FromSeconds(1.5))
            handled = true;
          break;
        // The rectangle at lParam is read, its bottom grown by one pixel and written back, and the
        // message is marked handled so this client area is used.
        case WM_NCCALCSIZE:
          handled = true;
          RECT rect = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));
          rect.bottom++;
          Marshal.StructureToPtr(rect, lParam, true);
          break;
      }
      return IntPtr.Zero;
    }
    /// <summary>
    /// Sends WM_SYSCOMMAND with the size command so the system's own resize loop starts from the
    /// grip.
    /// </summary>
    protected void ResizeGrip_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      const Int32 WM_SYSCOMMAND = 0x112;
      IntPtr SC_SIZE = (IntPtr)0xF008;
      SendMessage(_ocWindowProperties.Handle, WM_SYSCOMMAND, SC_SIZE, IntPtr.Zero);
    }
    /// <summary>
    /// Store releases open the store dialog; every other release opens the license dialog, both
    /// modal and owned by this window.
    /// </summary>
    protected void LicenseTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        Telemetry.TrackEvent("Licensing", new Dictionary<string, string> { { "LicenseTextBlock", "Clicked" } });
        if (MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree || MainSettings.Instance.ProgramRelease == ProgramReleases.StorePro)
        {
          WindowStore store = new();
          store.Owner = this;
          store.ShowDialog();
        }
        else
        {
          WindowLicense window = new();
          window.Owner = this;
          window.ShowDialog();
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error opening license dialog");
        Telemetry.TrackException(ex);
      }
    }
    /// <summary>
    /// A left double-click on a group title toggles the nearest enclosing Expander; clicks outside
    /// an Expander do nothing.
    /// </summary>
    protected void GroupTitle_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
      {
        Expander exp = cHelper.FindAncestor<Expander>((DependencyObject)sender);
        if (exp != null)
          exp.IsExpanded = !exp.IsExpanded;
      }
    }
    #endregion
    #region task button UI

    protected void LayoutButton_Click(object sender, RoutedEventArgs e) => OpenLayoutsPopup(sender);

    /// <summary>
    /// Holding Alt alone opens the non-modal debug window for the current path, which may be null,
    /// instead of the modal About dialog.
    /// </summary>
    protected void AboutButton_Click(object sender, RoutedEventArgs e)
    {
      if (Keyboard.Modifiers == ModifierKeys.Alt)
      {
        string path = CurrentPath?.path;
        DebugWindow debugWindow = new DebugWindow(path);
        debugWindow.Show();
        return;
      }

      var aboutWindow = new WindowAbout() { Owner = this };
      aboutWindow.ShowDialog();
    }

    /// <summary>
    /// Search needs a current path; without one an error is reported and no window opens.
    /// </summary>
    protected void SearchButton_Click(object sender, RoutedEventArgs e)
    {
      if (CurrentPath == null)
      {
        MyEventAggregator.LogError2(Properties.Resources.MSG_E_InvalidPath, "");
        return;
      }
      WindowSearch searchWindow = new WindowSearch(CurrentPath.path, this);
      searchWindow.Owner = WindowManager.Instance;
      searchWindow.Show();
    }
    /// <summary>
    /// Selected files from the current list are passed to the processor; with no selection or an
    /// error, an empty processor window opens instead.
    /// </summary>
    protected void FileProcessorBtn_Click(object sender, RoutedEventArgs e)
    {
      WindowFileProcessor processorWindow = null;
      try
      {
        StringCollection selectedFiles = cHelper.GetSelectedFilesAsStringCollection(_browsers.CurrentFLB);
        if (selectedFiles.Count > 0)
          processorWindow = new WindowFileProcessor(this, selectedFiles, "");
      }
      catch (Exception ex) { Telemetry.TrackException(ex); }

      // Covers both the empty-selection case and the exception path.
      processorWindow ??= new WindowFileProcessor(this);
      processorWindow.Owner = WindowManager.Instance;
      processorWindow.Show();
    }
    protected void NewWindowBtn_Click(object sender, RoutedEventArgs e) => WindowManager.Instance.NewWindowCommand.Execute(null);
    protected void TaskmasterBtn_Click(object sender, RoutedEventArgs e) => TaskmasterConnector.SendInstruction("TaskmasterShow");

    #endregion
    internal RoutedUICommand newTabCommand => _windowCommandCenter?.newTabCommand;

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The handler is copied to a local first so an unsubscribe between the check and the call
    /// cannot leave a null handler.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler propertyChangedEventHandler = PropertyChanged;
      if (propertyChangedEventHandler != null)
        propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    #region Virtual Desktop

    /// <summary>
    /// Returns true when the check throws, so a failing check makes the window count as being on
    /// the current desktop.
    /// </summary>
    internal bool IsWindowOnCurrentVirtualDesktop()
    {
      try
      {
        VirtualDesktopManager virtualDesktopManager = new();
        var res = virtualDesktopManager.IsWindowOnCurrentVirtualDesktop(_ocWindowProperties.Handle);
        return res;
      }
      catch (Exception)
      {
      }
      return true;
    }

    #endregion
    #region overrides

    #region Mouse / Keys
    /// <summary>
    /// Mouse back and forward buttons navigate the path history.
    /// </summary>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      base.OnMouseUp(e);
      if (e.ChangedButton == MouseButton.XButton1)
        _windowCommandCenter?.OpenPathPrevious();
      else if (e.ChangedButton == MouseButton.XButton2)
        _windowCommandCenter?.OpenPathNext();
    }

    /// <summary>
    /// Writes the new DPI and pixels-per-dip into MainSettings.Instance on every change for this
    /// window.
    /// </summary>
    protected override void OnDpiChanged(System.Windows.DpiScale oldDpi, System.Windows.DpiScale newDpi)
    {
      base.OnDpiChanged(oldDpi, newDpi);
      MainSettings.Instance.DPI = newDpi.PixelsPerInchX;
      MainSettings.Instance.PixelsPerDip = System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip;
    }

    /// <summary>
    /// Outside a TextBox, "\" opens the path editor and "~" opens the message control; typing
    /// inside a TextBox is left alone.
    /// </summary>
    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
      base.OnPreviewTextInput(e);
      IInputElement focusedElement = Keyboard.FocusedElement;
      System.Windows.Controls.TextBox t = cHelper.FindAncestor<System.Windows.Controls.TextBox>(focusedElement as DependencyObject);
      if (t == null)
      {
        // The path editor opens on key release through a one-shot handler; marking the input
        // handled stops the backslash reaching other elements.
        if (e.Text == "\\")
        {
          KeyUp += BackSlash_KeyUp;
          e.Handled = true;
        }
        else if(e.Text == "~")
        {
          _messageControl?.Open();
          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// Detaches itself first so only one key release opens the editor.
    /// </summary>
    private void BackSlash_KeyUp(object sender, KeyEventArgs e)
    {
      KeyUp -= BackSlash_KeyUp;
      OpenPathEdit(null);
    }

    /// <summary>
    /// Keys typed into a TextBox and any key with a modifier held are ignored.
    /// </summary>
    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);
      if (e.OriginalSource is System.Windows.Controls.TextBox) return;
      if (Keyboard.Modifiers != ModifierKeys.None || Keyboard.Modifiers.HasFlag(ModifierKeys.Windows)) return;

      switch (e.Key)
      {
        #region preview
        // Space toggles the preview of the selected item only when the preview window setting is
        // on; the key is marked handled even when no browsers exist.
        case Key.Space:
          if (!Properties.Settings.Default.UsePreviewWindow) return;
          e.Handled = true;
          if (_browsers == null) return;

          var item = _browsers.CurrentCUCB.SelectedFile;
          if (item is FileFolderData seldata)
          {
            FilesListBoxBase flb = _browsers.CurrentCUCB.CurrentFilesListBox;

            // The tip about preview being disabled while filtering is shown once, and the flag is
            // cleared after showing.
            if (Properties.Settings.Default.TipPreviewDisabledWhenFiltering && flb is FilesListBox lb && lb.IsFiltering)
            {
              var mess = new SimpleMessageBox(Properties.Resources.DLG_PreviewDisabledWhenFiltering, MessageBoxButton.OK);
              mess.ShowDialog();
              Properties.Settings.Default.TipPreviewDisabledWhenFiltering = false;
            }
            PreviewWindowManager.Instance.PreviewToggle(seldata, flb);
          }
          break;
        #endregion
        case Key.Escape:
          PreviewWindowManager.Instance.PreviewCloseIfAlredyOpen();
          break;
        // Only when the window itself has keyboard focus: Up passes -1 and Down passes 0, then the
        // selected file is focused.
        case Key.Up:
        case Key.Down: // if window is focused and you scroll using keys +- x items from selection
          if (Keyboard.FocusedElement == this)
          {
            _browsers?.CurrentFLB?.NextKeyDownIndexToSelectFocusShift((e.Key == Key.Up) ? -1 : 0);
            _browsers?.CurrentFLB?.FocusSelectedFile(true);
          }
          break;
      }
    }

    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);
      string path = CurrentPath?.path;

    }
    #endregion
    #region Adorners

    /// <summary>
    /// Replaces any existing dialog adorner, so only one is on the root's adorner layer; a mouse-up
    /// on it removes it.
    /// </summary>
    public void AdornDialog(UIElement element = null)
    {
      var adorners = new List<UIElement>();

      FrameworkElement rootElement = (FrameworkElement)Content;
      var layer = AdornerLayer.GetAdornerLayer(rootElement);

      if (element != null) adorners.Add(element);

      // The old adorner's handler is detached along with the removal so it no longer reacts to
      // clicks.
      if (_adornerpopup != null)
      {
        layer.Remove(_adornerpopup);
        _adornerpopup.MouseUp -= AdornDialog_MouseUp;
      }
      _adornerpopup = null;
      _adornerpopup = new AdornerPopup(rootElement, adorners);
      layer.Add(_adornerpopup);
      _adornerpopup.MouseUp += AdornDialog_MouseUp;
    }

    private void AdornDialog_MouseUp(object sender, EventArgs e) => AdornDialogRemove();

    /// <summary>
    /// Removes the current dialog adorner from the root's layer and detaches its handler.
    /// </summary>
    public void AdornDialogRemove()
    {
      FrameworkElement rootElement = (FrameworkElement)Content;
      var layer = AdornerLayer.GetAdornerLayer(rootElement);
      if (_adornerpopup != null)
      {
        layer.Remove(_adornerpopup);
        _adornerpopup.MouseUp -= AdornDialog_MouseUp;
      }
    }

    /// <summary>
    /// Any previous flash adorner is removed first; element is required and element2 is optional.
    /// </summary>
    public void AdornByFlash(UIElement element, UIElement element2 = null)
    {
      AdornByFlashRemove();

      var adorners = new List<UIElement>();

      FrameworkElement rootElement = (FrameworkElement)Content;
      var layer = AdornerLayer.GetAdornerLayer(rootElement);

      adorners.Add(element);
      if (element2 != null) adorners.Add(element2);

      _adornerItem = null;
      _adornerItem = new AdornerItem(rootElement, adorners);
      layer.Add(_adornerItem);
    }

    /// <summary>
    /// Guards against a null Content before looking up the adorner layer.
    /// </summary>
    public void AdornByFlashRemove()
    {
      FrameworkElement rootElement = (FrameworkElement)Content;
      if (rootElement != null)
      {
        var layer = AdornerLayer.GetAdornerLayer(rootElement);
        if (_adornerItem != null)
          layer.Remove(_adornerItem);
      }
    }

    #endregion
    #region Popup

    /// <summary>
    /// Opening the popup also hides the layouts discovery tip. With a null sender it opens at the
    /// mouse, otherwise centred on the sender; StaysOpen false closes it on an outside click.
    /// </summary>
    internal void OpenLayoutsPopup(object sender)
    {
      Properties.Settings.Default.DiscoverTipLayouts = Visibility.Collapsed;
      Popup popup = new();
      popup.StaysOpen = false;
      popup.AllowsTransparency = true;
      popup.ClipToBounds = false;
      // A null sender lets callers without a button open the popup at the cursor.
      if (sender == null)
        popup.Placement = PlacementMode.Mouse;
      else
      {
        popup.PlacementTarget = (UIElement)sender;
        popup.Placement = PlacementMode.Center;
      }
      popup.PopupAnimation = PopupAnimation.None;
      popup.VerticalOffset = 0;
      LayoutSelector sl = new();
      sl.Template = (ControlTemplate)Application.Current.Resources["PopupWithShadowContentTemplate"];
      sl.SetSelection(_ocWindowProperties);

      popup.Child = sl;
      popup.Closed += LayoutPopupClosed;
      try
      {
        popup.IsOpen = true;
      }
      catch { }
    }

    /// <summary>
    /// On close, the selection is compared with the current layout; an unchanged type and split do
    /// nothing.
    /// </summary>
    private void LayoutPopupClosed(object sender, EventArgs e)
    {
      Popup popup = (Popup)sender;
      popup.Closed -= LayoutPopupClosed;

      if (popup.Child is LayoutSelector sl)
      {
        var owt = sl.GetOCWinTypes();
        BrowsersLayoutSplits bls = sl.GetBrowsersLayoutSplits();

        // Same window type and same split: nothing to change.
        if (_ocWindowProperties.WinType == owt && _ocWindowProperties.browsersLayoutSplit == bls)
          return;

        // When the type equals the one held by the selector's own _props, only the split changed,
        // which a multipanel holder can apply in place.
        if (sl._props.WinType == owt)
        {
          if (_browsers is BrowserHolderViewMultipanel multi) // showing/hiding columns inside existing layout
            multi.SwitchLayout();
        }
        else // diff layout selected
        {
          // The new split is stored before the switch so the window manager can apply it when it
          // builds the new layout.
          _ocWindowProperties.browsersLayoutSplit = bls;
          WindowManager.Instance.SwitchWindowLayout(this, owt);
        }
      }
    }
    #endregion
    #endregion

    #region automation

    /// <summary>
    /// Write-only entry point for outside callers; setting a path navigates the window and the
    /// property then resets itself.
    /// </summary>
    public static readonly DependencyProperty AutomationCurrentPathSetProperty =
    DependencyProperty.Register("AutomationCurrentPathSet", typeof(string), typeof(OCWinBase), new PropertyMetadata(OnAutomationCurrentPathSet));
    public string AutomationCurrentPathSet
    {
      get { return (string)GetValue(AutomationCurrentPathSetProperty); }
      set { SetValue(AutomationCurrentPathSetProperty, value); }
    }
    /// <summary>
    /// Resolves the value as a file, a folder, an environment-variable path or a path under the
    /// user profile, navigates, then brings the window forward. Example: "%TEMP%" resolves through
    /// the environment, "Documents" under the profile.
    /// </summary>
    private static void OnAutomationCurrentPathSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      OCWinBase window = (OCWinBase)d;
      try
      {
        string newPath = e.NewValue as string;
        // An empty value returns early, which is what the reset at the end causes when it
        // re-enters this callback.
        if (string.IsNullOrEmpty(newPath)) return;
        // if short path
        if (newPath.Contains("~"))
          newPath = Alphaleonis.Win32.Filesystem.Path.GetLongFrom83ShortPath(newPath);

        // A file is converted to a folder plus selected-file pair, so the window shows the file's
        // folder with the file selected.
        if (cHelperFiles.FileExists(newPath))
        {
          SharedPath path = cHelperFiles.ConvertPathToPathFilePair(newPath);
          window.CurrentPath = path;
        }
        else if (cHelperFiles.DirectoryExists(newPath))
          window.CurrentPath = new(newPath, false);
        else
        {
          // Both fallbacks are computed up front; the error message reports the expanded form.
          string envVar = Environment.ExpandEnvironmentVariables(newPath);
          string userPrefix = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), newPath);
          if (cHelperFiles.DirectoryExists(envVar))
            window.CurrentPath = new(envVar, false);
          else if (cHelperFiles.DirectoryExists(userPrefix))
            window.CurrentPath = new(userPrefix, false);
          else
          {
            Log.Error("\"" + envVar + "\" doesn't exist as a filesystem item");
            MyEventAggregator.LogError2("Path " + envVar + " couldn't be found", "");
          }
        }
        // Reached even when the path could not be found; only an exception skips it.
        window.SwitchToWindow(false);
      }
      catch (Exception ex) { Log.Error(ex.Message); }

      window.AutomationCurrentPathSet = string.Empty; //need to use another field to stop binding loop
    }
    /// <summary>
    /// Read-only mirror for outside callers, updated in OnPathChanged.
    /// </summary>
    public static readonly DependencyProperty AutomationCurrentPathGetProperty =
    DependencyProperty.Register("AutomationCurrentPathGet", typeof(string), typeof(OCWinBase), new PropertyMetadata(string.Empty));
    public string AutomationCurrentPathGet
    {
      get { return (string)GetValue(AutomationCurrentPathGetProperty); }
      set { SetValue(AutomationCurrentPathGetProperty, value); }
    }

    public static readonly DependencyProperty AutomationSelectedFileProperty =
    DependencyProperty.Register("AutomationSelectedFile", typeof(string), typeof(OCWinBase), new PropertyMetadata(string.Empty));
    public string AutomationSelectedFile
    {
      get { return (string)GetValue(AutomationSelectedFileProperty); }
      set { SetValue(AutomationSelectedFileProperty, value); }
    }

    /// <summary>
    /// Updated from the recent-folders list whenever OnPathChanged adds to history.
    /// </summary>
    public static readonly DependencyProperty AutomationRecentFoldersProperty =
    DependencyProperty.Register("AutomationRecentFolders", typeof(string), typeof(OCWinBase), new PropertyMetadata(string.Empty));
    public string AutomationRecentFolders
    {
      get { return (string)GetValue(AutomationRecentFoldersProperty); }
      set { SetValue(AutomationRecentFoldersProperty, value); }
    }

    /// <summary>
    /// Key for loading and saving placement and for taskbar identity; SaveState skips "temp", and
    /// OnClosing does not record "temp" as the last opened window.
    /// </summary>
    public static readonly DependencyProperty WindowNameProperty =
      DependencyProperty.Register("WindowName", typeof(string), typeof(OCWinBase), new PropertyMetadata(string.Empty));
    public string WindowName
    {
      get { return (string)GetValue(WindowNameProperty); }
      set { SetValue(WindowNameProperty, value); }
    }
    #endregion
  }
}
