// The program's settings, in the form the Visual Studio settings designer generates: one
// user-scoped property per setting, with its default value. PortableSettingsProvider (see
// Settings.cs) stores them in the portable JSON settings file that SettingsManager names.

namespace Melratra.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public char AB {
            get {
                return ((char)(this["AB"]));
            }
            set {
                this["AB"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF0078D7")]
        public global::System.Windows.Media.Color AccentColor {
            get {
                return ((global::System.Windows.Media.Color)(this["AccentColor"]));
            }
            set {
                this["AccentColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ActivationKey {
            get {
                return ((string)(this["ActivationKey"]));
            }
            set {
                this["ActivationKey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ActivationKeyStore {
            get {
                return ((string)(this["ActivationKeyStore"]));
            }
            set {
                this["ActivationKeyStore"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AddShortcutText {
            get {
                return ((bool)(this["AddShortcutText"]));
            }
            set {
                this["AddShortcutText"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowSystemCachedThumbs {
            get {
                return ((bool)(this["AllowSystemCachedThumbs"]));
            }
            set {
                this["AllowSystemCachedThumbs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AllowThumbsLargerThan256 {
            get {
                return ((bool)(this["AllowThumbsLargerThan256"]));
            }
            set {
                this["AllowThumbsLargerThan256"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AltRenameMethod {
            get {
                return ((bool)(this["AltRenameMethod"]));
            }
            set {
                this["AltRenameMethod"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int AnimationDuration {
            get {
                return ((int)(this["AnimationDuration"]));
            }
            set {
                this["AnimationDuration"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AskToCloseToSystray {
            get {
                return ((bool)(this["AskToCloseToSystray"]));
            }
            set {
                this["AskToCloseToSystray"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AskedToPurchaseLicense {
            get {
                return ((bool)(this["AskedToPurchaseLicense"]));
            }
            set {
                this["AskedToPurchaseLicense"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AskedToUpgradeLicense {
            get {
                return ((bool)(this["AskedToUpgradeLicense"]));
            }
            set {
                this["AskedToUpgradeLicense"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AudioDownloadCMD {
            get {
                return ((string)(this["AudioDownloadCMD"]));
            }
            set {
                this["AudioDownloadCMD"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoAddPhonesOnStartup {
            get {
                return ((bool)(this["AutoAddPhonesOnStartup"]));
            }
            set {
                this["AutoAddPhonesOnStartup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoSwitchToThumbView {
            get {
                return ((bool)(this["AutoSwitchToThumbView"]));
            }
            set {
                this["AutoSwitchToThumbView"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BoldifyNumbers {
            get {
                return ((bool)(this["BoldifyNumbers"]));
            }
            set {
                this["BoldifyNumbers"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public double BrowserCollapseBreakpointHeight {
            get {
                return ((double)(this["BrowserCollapseBreakpointHeight"]));
            }
            set {
                this["BrowserCollapseBreakpointHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("250")]
        public double BrowserCollapseBreakpointWidth {
            get {
                return ((double)(this["BrowserCollapseBreakpointWidth"]));
            }
            set {
                this["BrowserCollapseBreakpointWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Visible")]
        public global::System.Windows.Visibility ButtonsToolbarVisibility {
            get {
                return ((global::System.Windows.Visibility)(this["ButtonsToolbarVisibility"]));
            }
            set {
                this["ButtonsToolbarVisibility"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CacheIcons {
            get {
                return ((bool)(this["CacheIcons"]));
            }
            set {
                this["CacheIcons"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CheckArchiveBeforeExtracting {
            get {
                return ((bool)(this["CheckArchiveBeforeExtracting"]));
            }
            set {
                this["CheckArchiveBeforeExtracting"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CheckForUpdates {
            get {
                return ((bool)(this["CheckForUpdates"]));
            }
            set {
                this["CheckForUpdates"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CheckIfFolderExistsBeforeOpeningAsync {
            get {
                return ((bool)(this["CheckIfFolderExistsBeforeOpeningAsync"]));
            }
            set {
                this["CheckIfFolderExistsBeforeOpeningAsync"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CleanFilenames {
            get {
                return ((bool)(this["CleanFilenames"]));
            }
            set {
                this["CleanFilenames"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ClearHistoryOnClose {
            get {
                return ((bool)(this["ClearHistoryOnClose"]));
            }
            set {
                this["ClearHistoryOnClose"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CloseToSystray {
            get {
                return ((bool)(this["CloseToSystray"]));
            }
            set {
                this["CloseToSystray"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Center")]
        public global::System.Windows.VerticalAlignment CollapsedFolderNameAlignment {
            get {
                return ((global::System.Windows.VerticalAlignment)(this["CollapsedFolderNameAlignment"]));
            }
            set {
                this["CollapsedFolderNameAlignment"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ColorizeLargeFileSize {
            get {
                return ((bool)(this["ColorizeLargeFileSize"]));
            }
            set {
                this["ColorizeLargeFileSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ColumnClickToOpen {
            get {
                return ((bool)(this["ColumnClickToOpen"]));
            }
            set {
                this["ColumnClickToOpen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ColumnExpandOnFocus {
            get {
                return ((bool)(this["ColumnExpandOnFocus"]));
            }
            set {
                this["ColumnExpandOnFocus"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Left")]
        public global::System.Windows.HorizontalAlignment ColumnsAlignment {
            get {
                return ((global::System.Windows.HorizontalAlignment)(this["ColumnsAlignment"]));
            }
            set {
                this["ColumnsAlignment"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Left")]
        public global::System.Windows.HorizontalAlignment ColumnsAlignmentNavPane {
            get {
                return ((global::System.Windows.HorizontalAlignment)(this["ColumnsAlignmentNavPane"]));
            }
            set {
                this["ColumnsAlignmentNavPane"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ColumnsCreateNewWithoutAnimating {
            get {
                return ((bool)(this["ColumnsCreateNewWithoutAnimating"]));
            }
            set {
                this["ColumnsCreateNewWithoutAnimating"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double ColumnsHeight {
            get {
                return ((double)(this["ColumnsHeight"]));
            }
            set {
                this["ColumnsHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public double ColumnsMainPanelWidth {
            get {
                return ((double)(this["ColumnsMainPanelWidth"]));
            }
            set {
                this["ColumnsMainPanelWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double ColumnsMainPanelWidthVertical {
            get {
                return ((double)(this["ColumnsMainPanelWidthVertical"]));
            }
            set {
                this["ColumnsMainPanelWidthVertical"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ColumnsPanelExpand {
            get {
                return ((bool)(this["ColumnsPanelExpand"]));
            }
            set {
                this["ColumnsPanelExpand"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnsPanelExpandDelay {
            get {
                return ((int)(this["ColumnsPanelExpandDelay"]));
            }
            set {
                this["ColumnsPanelExpandDelay"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnsPanelExpandDuration {
            get {
                return ((int)(this["ColumnsPanelExpandDuration"]));
            }
            set {
                this["ColumnsPanelExpandDuration"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ColumnsPanelExpandHorizontal {
            get {
                return ((bool)(this["ColumnsPanelExpandHorizontal"]));
            }
            set {
                this["ColumnsPanelExpandHorizontal"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("250")]
        public double ColumnsPanelExpandMaxWidth {
            get {
                return ((double)(this["ColumnsPanelExpandMaxWidth"]));
            }
            set {
                this["ColumnsPanelExpandMaxWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public double ColumnsPanelWidth {
            get {
                return ((double)(this["ColumnsPanelWidth"]));
            }
            set {
                this["ColumnsPanelWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public double ColumnsPanelWidthMinimum {
            get {
                return ((double)(this["ColumnsPanelWidthMinimum"]));
            }
            set {
                this["ColumnsPanelWidthMinimum"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("120")]
        public double ColumnsPanelWidthSmall {
            get {
                return ((double)(this["ColumnsPanelWidthSmall"]));
            }
            set {
                this["ColumnsPanelWidthSmall"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CMD")]
        public global::Melratra.CommandShells CommandShell {
            get {
                return ((global::Melratra.CommandShells)(this["CommandShell"]));
            }
            set {
                this["CommandShell"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Backslash")]
        public global::Melratra.CopyPathFormats CopyPathFormat {
            get {
                return ((global::Melratra.CopyPathFormats)(this["CopyPathFormat"]));
            }
            set {
                this["CopyPathFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CreateTabAfterCurrent {
            get {
                return ((bool)(this["CreateTabAfterCurrent"]));
            }
            set {
                this["CreateTabAfterCurrent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomComputerName {
            get {
                return ((string)(this["CustomComputerName"]));
            }
            set {
                this["CustomComputerName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomIconPath {
            get {
                return ((string)(this["CustomIconPath"]));
            }
            set {
                this["CustomIconPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomShellArguments {
            get {
                return ((string)(this["CustomShellArguments"]));
            }
            set {
                this["CustomShellArguments"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomThemePath {
            get {
                return ((string)(this["CustomThemePath"]));
            }
            set {
                this["CustomThemePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("yyyy-MM-dd")]
        public string DateFormat {
            get {
                return ((string)(this["DateFormat"]));
            }
            set {
                this["DateFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Vertical")]
        public global::Melratra.BrowsersLayoutSplits DefaultBrowserLayout {
            get {
                return ((global::Melratra.BrowsersLayoutSplits)(this["DefaultBrowserLayout"]));
            }
            set {
                this["DefaultBrowserLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultPath {
            get {
                return ((string)(this["DefaultPath"]));
            }
            set {
                this["DefaultPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Ascending")]
        public global::System.ComponentModel.ListSortDirection DefaultSortDirection {
            get {
                return ((global::System.ComponentModel.ListSortDirection)(this["DefaultSortDirection"]));
            }
            set {
                this["DefaultSortDirection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FileName")]
        public global::Melratra.FilesSorting DefaultSortFilesBy {
            get {
                return ((global::Melratra.FilesSorting)(this["DefaultSortFilesBy"]));
            }
            set {
                this["DefaultSortFilesBy"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DefaultSortFoldersOnTop {
            get {
                return ((bool)(this["DefaultSortFoldersOnTop"]));
            }
            set {
                this["DefaultSortFoldersOnTop"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Dual")]
        public global::Melratra.OCWinTypes DefaultWinType {
            get {
                return ((global::Melratra.OCWinTypes)(this["DefaultWinType"]));
            }
            set {
                this["DefaultWinType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableTaskbarGrouping {
            get {
                return ((bool)(this["DisableTaskbarGrouping"]));
            }
            set {
                this["DisableTaskbarGrouping"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Visible")]
        public global::System.Windows.Visibility DiscoverTipColumns {
            get {
                return ((global::System.Windows.Visibility)(this["DiscoverTipColumns"]));
            }
            set {
                this["DiscoverTipColumns"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Visible")]
        public global::System.Windows.Visibility DiscoverTipLayouts {
            get {
                return ((global::System.Windows.Visibility)(this["DiscoverTipLayouts"]));
            }
            set {
                this["DiscoverTipLayouts"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Visible")]
        public global::System.Windows.Visibility DiscoverTipPathEdit {
            get {
                return ((global::System.Windows.Visibility)(this["DiscoverTipPathEdit"]));
            }
            set {
                this["DiscoverTipPathEdit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DragAlwaysMoves {
            get {
                return ((bool)(this["DragAlwaysMoves"]));
            }
            set {
                this["DragAlwaysMoves"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("190")]
        public int DragCancellationThresholdMs {
            get {
                return ((int)(this["DragCancellationThresholdMs"]));
            }
            set {
                this["DragCancellationThresholdMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DrawFilenameUnderThumb {
            get {
                return ((bool)(this["DrawFilenameUnderThumb"]));
            }
            set {
                this["DrawFilenameUnderThumb"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EMail {
            get {
                return ((string)(this["EMail"]));
            }
            set {
                this["EMail"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("$SentOn - $SenderName - $Subject")]
        public string EmailNamingFormat {
            get {
                return ((string)(this["EmailNamingFormat"]));
            }
            set {
                this["EmailNamingFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int EmailNamingMaxLength {
            get {
                return ((int)(this["EmailNamingMaxLength"]));
            }
            set {
                this["EmailNamingMaxLength"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableAnimations {
            get {
                return ((bool)(this["EnableAnimations"]));
            }
            set {
                this["EnableAnimations"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableSFP {
            get {
                return ((bool)(this["EnableSFP"]));
            }
            set {
                this["EnableSFP"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExcludedShellContextMenuItems {
            get {
                return ((string)(this["ExcludedShellContextMenuItems"]));
            }
            set {
                this["ExcludedShellContextMenuItems"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExcludedWatcherKeywords {
            get {
                return ((string)(this["ExcludedWatcherKeywords"]));
            }
            set {
                this["ExcludedWatcherKeywords"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("zip,7z,bzip2,gzip,tar,wim,rar,ar,arj,cab,chm,cpio,cramfs,dmg,ext,fat,gpt,hfs,ihex,img,iso,lzh,lzma,mbr,nsis,ntfs,qcow2,rpm,squashfs,udf,uefi,vdi,vhd,vmdk,wim,xar,z")]
        public string ExtensionsArchive {
            get {
                return ((string)(this["ExtensionsArchive"]));
            }
            set {
                this["ExtensionsArchive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("mp3,wav,aiff,fac,aac,flac,m4a,ape,mka,mpc,opus,oga,tak,wv")]
        public string ExtensionsAudio {
            get {
                return ((string)(this["ExtensionsAudio"]));
            }
            set {
                this["ExtensionsAudio"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("doc,docm,docx,dotm,dotx,xls,xlsx,xlsm,xlsb,xlt,xltm,xppt,pptx,pot,potm,pps,ppsm,ppsx,potx,ppt,pptm,pptx,ott,odt,ods,odp,ott,rtf")]
        public string ExtensionsDocument {
            get {
                return ((string)(this["ExtensionsDocument"]));
            }
            set {
                this["ExtensionsDocument"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("bat,ps1,py")]
        public string ExtensionsExecutable {
            get {
                return ((string)(this["ExtensionsExecutable"]));
            }
            set {
                this["ExtensionsExecutable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AAI,ART,ARW,AVS,BPG,BMP,BMP2,BMP3,BRF,CALS,CGM,CIN,CMYK,CMYKA,CUR,CUT,DCM,DCR,DCX,DDS,DIB,DJVU,DOT,DPX,EMF,EPDF,EPI,EPS,EPS2,EPS3,EPSF,EPSI,EPT,EXR,FAX,FIG,FITS,FPX,GPLT,GRAY,HDR,HEIC,HPGL,HRZ,ICO,ISOBRL,ISBRL6,JBIG,JNG,JP2,JPT,J2C,J2K,JXR,MAT,MONO,MNG,M2V,MRW,MTV,NEF,ORF,OTB,P7,PALM,PAM,PBM,PCD,PCDS,PCL,PCX,PEF,PES,PFA,PFB,PFM,PGM,PICON,PICT,PIX,PNG,PNG8,PNG00,PNG24,PNG32,PNG48,PNG64,PNM,PPM,PSB,PSD,PTIF,PWB,RAD,RAF,RGB,RGBA,RGF,RLA,RLE,SCT,SFW,SGI,SID,SUN,SVG,TGA,TIF,TIFF,TIM,UIL,VIFF,VICAR,VBMP,WDP,WEBP,WPG,X,XBM,XCF,XPM,XWD,X3F,YCbCr,YCbCrA,YUV,JFIF,AVIF")]
        public string ExtensionsImage {
            get {
                return ((string)(this["ExtensionsImage"]));
            }
            set {
                this["ExtensionsImage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("JPG,JPEG,CR2,CRW,DNG,JXL")]
        public string ExtensionsPhoto {
            get {
                return ((string)(this["ExtensionsPhoto"]));
            }
            set {
                this["ExtensionsPhoto"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("mkv,gif,avi,mp4,mov,hdmov,mk3d,webm,m4v,mp4v,mpv4,3gp,3g2,3gp2,3gpp,wmv,wmv2,wmv3,wtv,wmva,wvc1,h264,h263,h265,divx,mpeg,mpg,m1v,m2v,mp2v,mpv2,vob,evo,asf,ogm,ogv,hevc,m2ts,m2t,mjpeg,mts,mxf,rm")]
        public string ExtensionsVideo {
            get {
                return ((string)(this["ExtensionsVideo"]));
            }
            set {
                this["ExtensionsVideo"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ExtractAllFolderIcons {
            get {
                return ((bool)(this["ExtractAllFolderIcons"]));
            }
            set {
                this["ExtractAllFolderIcons"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Visible")]
        public global::System.Windows.Visibility FLBNavButtonsVisibility {
            get {
                return ((global::System.Windows.Visibility)(this["FLBNavButtonsVisibility"]));
            }
            set {
                this["FLBNavButtonsVisibility"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Visible")]
        public global::System.Windows.Visibility FLBSortButtonsVisibility {
            get {
                return ((global::System.Windows.Visibility)(this["FLBSortButtonsVisibility"]));
            }
            set {
                this["FLBSortButtonsVisibility"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Visible")]
        public global::System.Windows.Visibility FLBSummaryVisibility {
            get {
                return ((global::System.Windows.Visibility)(this["FLBSummaryVisibility"]));
            }
            set {
                this["FLBSummaryVisibility"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Visible")]
        public global::System.Windows.Visibility FLBTitleVisibility {
            get {
                return ((global::System.Windows.Visibility)(this["FLBTitleVisibility"]));
            }
            set {
                this["FLBTitleVisibility"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FPClearItemOnDone {
            get {
                return ((bool)(this["FPClearItemOnDone"]));
            }
            set {
                this["FPClearItemOnDone"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FSWDelay {
            get {
                return ((int)(this["FSWDelay"]));
            }
            set {
                this["FSWDelay"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double FileAgeLuma {
            get {
                return ((double)(this["FileAgeLuma"]));
            }
            set {
                this["FileAgeLuma"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double FileAgeSaturation {
            get {
                return ((double)(this["FileAgeSaturation"]));
            }
            set {
                this["FileAgeSaturation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("var")]
        public string FileAgeType {
            get {
                return ((string)(this["FileAgeType"]));
            }
            set {
                this["FileAgeType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double FileDetailsHeight {
            get {
                return ((double)(this["FileDetailsHeight"]));
            }
            set {
                this["FileDetailsHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double FileDetailsWidth {
            get {
                return ((double)(this["FileDetailsWidth"]));
            }
            set {
                this["FileDetailsWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FileIconsTheme {
            get {
                return ((string)(this["FileIconsTheme"]));
            }
            set {
                this["FileIconsTheme"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int FileNameMaxLines {
            get {
                return ((int)(this["FileNameMaxLines"]));
            }
            set {
                this["FileNameMaxLines"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("End")]
        public global::Melratra.FileNameTrimming FileNameTrimming {
            get {
                return ((global::Melratra.FileNameTrimming)(this["FileNameTrimming"]));
            }
            set {
                this["FileNameTrimming"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Default")]
        public global::Melratra.FileOperationHandler FileOperationHandler {
            get {
                return ((global::Melratra.FileOperationHandler)(this["FileOperationHandler"]));
            }
            set {
                this["FileOperationHandler"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Var")]
        public global::Melratra.FileSizeFormats FileSizeFormat {
            get {
                return ((global::Melratra.FileSizeFormats)(this["FileSizeFormat"]));
            }
            set {
                this["FileSizeFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Default")]
        public string FileViewDefaultName {
            get {
                return ((string)(this["FileViewDefaultName"]));
            }
            set {
                this["FileViewDefaultName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Thumbnail Grid")]
        public string FileViewThumbnailName {
            get {
                return ((string)(this["FileViewThumbnailName"]));
            }
            set {
                this["FileViewThumbnailName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FixFpu {
            get {
                return ((bool)(this["FixFpu"]));
            }
            set {
                this["FixFpu"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FixLongPathOp {
            get {
                return ((bool)(this["FixLongPathOp"]));
            }
            set {
                this["FixLongPathOp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FocusVisualBreathing")]
        public string FocusVisualStyle {
            get {
                return ((string)(this["FocusVisualStyle"]));
            }
            set {
                this["FocusVisualStyle"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FolderColumnsMode {
            get {
                return ((int)(this["FolderColumnsMode"]));
            }
            set {
                this["FolderColumnsMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FolderIconsTheme {
            get {
                return ((string)(this["FolderIconsTheme"]));
            }
            set {
                this["FolderIconsTheme"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600")]
        public int FolderRefreshTimer {
            get {
                return ((int)(this["FolderRefreshTimer"]));
            }
            set {
                this["FolderRefreshTimer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Single")]
        public global::Melratra.FolderThumbStyles FolderThumbStyle {
            get {
                return ((global::Melratra.FolderThumbStyles)(this["FolderThumbStyle"]));
            }
            set {
                this["FolderThumbStyle"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FoldersSortByNameAlways {
            get {
                return ((bool)(this["FoldersSortByNameAlways"]));
            }
            set {
                this["FoldersSortByNameAlways"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Font {
            get {
                return ((string)(this["Font"]));
            }
            set {
                this["Font"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::System.Windows.FontStretch FontStretch {
            get {
                return ((global::System.Windows.FontStretch)(this["FontStretch"]));
            }
            set {
                this["FontStretch"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GetCloudThumbs {
            get {
                return ((bool)(this["GetCloudThumbs"]));
            }
            set {
                this["GetCloudThumbs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Guid {
            get {
                return ((string)(this["Guid"]));
            }
            set {
                this["Guid"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool HandleAllArchives {
            get {
                return ((bool)(this["HandleAllArchives"]));
            }
            set {
                this["HandleAllArchives"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HasStats4 {
            get {
                return ((bool)(this["HasStats4"]));
            }
            set {
                this["HasStats4"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("tmp,temp")]
        public string HiddenFilesExtList {
            get {
                return ((string)(this["HiddenFilesExtList"]));
            }
            set {
                this["HiddenFilesExtList"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Thumbs.db,DumpStack.log,pagefile.sys,swapfile.sys,System Volume Information,$Recycle.Bin,desktop.ini")]
        public string HiddenFilesList {
            get {
                return ((string)(this["HiddenFilesList"]));
            }
            set {
                this["HiddenFilesList"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("~$")]
        public string HiddenFilesPrefixList {
            get {
                return ((string)(this["HiddenFilesPrefixList"]));
            }
            set {
                this["HiddenFilesPrefixList"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool HideExtensionIfExtensionColumnVisible {
            get {
                return ((bool)(this["HideExtensionIfExtensionColumnVisible"]));
            }
            set {
                this["HideExtensionIfExtensionColumnVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideLastWindow {
            get {
                return ((bool)(this["HideLastWindow"]));
            }
            set {
                this["HideLastWindow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool HideTempFiles {
            get {
                return ((bool)(this["HideTempFiles"]));
            }
            set {
                this["HideTempFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int HistoryMaxItems {
            get {
                return ((int)(this["HistoryMaxItems"]));
            }
            set {
                this["HistoryMaxItems"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("O")]
        public string HotkeyChar {
            get {
                return ((string)(this["HotkeyChar"]));
            }
            set {
                this["HotkeyChar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Control")]
        public global::Melratra.ModifierKeysSingle HotkeyModifier {
            get {
                return ((global::Melratra.ModifierKeysSingle)(this["HotkeyModifier"]));
            }
            set {
                this["HotkeyModifier"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HotkeySwitchesToWindow {
            get {
                return ((bool)(this["HotkeySwitchesToWindow"]));
            }
            set {
                this["HotkeySwitchesToWindow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool InheritFilesView {
            get {
                return ((bool)(this["InheritFilesView"]));
            }
            set {
                this["InheritFilesView"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool InterceptPaste {
            get {
                return ((bool)(this["InterceptPaste"]));
            }
            set {
                this["InterceptPaste"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsEdu {
            get {
                return ((bool)(this["IsEdu"]));
            }
            set {
                this["IsEdu"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsPro {
            get {
                return ((bool)(this["IsPro"]));
            }
            set {
                this["IsPro"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::Melratra.ItemBackgroundColorSources ItemBackgroundColorSource {
            get {
                return ((global::Melratra.ItemBackgroundColorSources)(this["ItemBackgroundColorSource"]));
            }
            set {
                this["ItemBackgroundColorSource"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public int ItemFontSize {
            get {
                return ((int)(this["ItemFontSize"]));
            }
            set {
                this["ItemFontSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool KeepTabAlias {
            get {
                return ((bool)(this["KeepTabAlias"]));
            }
            set {
                this["KeepTabAlias"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Language {
            get {
                return ((string)(this["Language"]));
            }
            set {
                this["Language"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastOpenedWindow {
            get {
                return ((string)(this["LastOpenedWindow"]));
            }
            set {
                this["LastOpenedWindow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::System.DateTime LastSessionStartDateTime {
            get {
                return ((global::System.DateTime)(this["LastSessionStartDateTime"]));
            }
            set {
                this["LastSessionStartDateTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::System.DateTime LastUpdateCheck {
            get {
                return ((global::System.DateTime)(this["LastUpdateCheck"]));
            }
            set {
                this["LastUpdateCheck"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LicenseAccepted {
            get {
                return ((bool)(this["LicenseAccepted"]));
            }
            set {
                this["LicenseAccepted"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool LimitFileNameLength {
            get {
                return ((bool)(this["LimitFileNameLength"]));
            }
            set {
                this["LimitFileNameLength"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public double ListItemPadding {
            get {
                return ((double)(this["ListItemPadding"]));
            }
            set {
                this["ListItemPadding"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LiveSorting {
            get {
                return ((bool)(this["LiveSorting"]));
            }
            set {
                this["LiveSorting"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogDetailedMessages {
            get {
                return ((bool)(this["LogDetailedMessages"]));
            }
            set {
                this["LogDetailedMessages"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MMBOpenNewTab {
            get {
                return ((bool)(this["MMBOpenNewTab"]));
            }
            set {
                this["MMBOpenNewTab"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MainFolderIcon {
            get {
                return ((string)(this["MainFolderIcon"]));
            }
            set {
                this["MainFolderIcon"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int MediaJumpPercent {
            get {
                return ((int)(this["MediaJumpPercent"]));
            }
            set {
                this["MediaJumpPercent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int MediaJumpSecondsBack {
            get {
                return ((int)(this["MediaJumpSecondsBack"]));
            }
            set {
                this["MediaJumpSecondsBack"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int MediaJumpSecondsForward {
            get {
                return ((int)(this["MediaJumpSecondsForward"]));
            }
            set {
                this["MediaJumpSecondsForward"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MediaJumpToPercentages {
            get {
                return ((bool)(this["MediaJumpToPercentages"]));
            }
            set {
                this["MediaJumpToPercentages"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MenuItemPadding {
            get {
                return ((double)(this["MenuItemPadding"]));
            }
            set {
                this["MenuItemPadding"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int MetaMaxLineCount {
            get {
                return ((int)(this["MetaMaxLineCount"]));
            }
            set {
                this["MetaMaxLineCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("txt,text,md,ini,xml,json,html,htm,config,conf,cfg,srt,sub,ascii,asc,nfo,inf,readme,me,!!!,1st,url")]
        public string MetaTextExtensions {
            get {
                return ((string)(this["MetaTextExtensions"]));
            }
            set {
                this["MetaTextExtensions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MinimizeToTray {
            get {
                return ((bool)(this["MinimizeToTray"]));
            }
            set {
                this["MinimizeToTray"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int MouseDebounceTime {
            get {
                return ((int)(this["MouseDebounceTime"]));
            }
            set {
                this["MouseDebounceTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string NamedLicense {
            get {
                return ((string)(this["NamedLicense"]));
            }
            set {
                this["NamedLicense"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool NewTabClonesCurrent {
            get {
                return ((bool)(this["NewTabClonesCurrent"]));
            }
            set {
                this["NewTabClonesCurrent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int NotificationDuration {
            get {
                return ((int)(this["NotificationDuration"]));
            }
            set {
                this["NotificationDuration"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::Melratra.MessageVerbosityLevels NotificationLevel {
            get {
                return ((global::Melratra.MessageVerbosityLevels)(this["NotificationLevel"]));
            }
            set {
                this["NotificationLevel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int NumberOfCrashes {
            get {
                return ((int)(this["NumberOfCrashes"]));
            }
            set {
                this["NumberOfCrashes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int NumberOfRuns {
            get {
                return ((int)(this["NumberOfRuns"]));
            }
            set {
                this["NumberOfRuns"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int OfficeFilesWorkaround {
            get {
                return ((int)(this["OfficeFilesWorkaround"]));
            }
            set {
                this["OfficeFilesWorkaround"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OneDrivePath {
            get {
                return ((string)(this["OneDrivePath"]));
            }
            set {
                this["OneDrivePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OpenArgsPathInNewTab {
            get {
                return ((bool)(this["OpenArgsPathInNewTab"]));
            }
            set {
                this["OpenArgsPathInNewTab"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool OpenConnectorOnStart {
            get {
                return ((bool)(this["OpenConnectorOnStart"]));
            }
            set {
                this["OpenConnectorOnStart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OpenFilesThroughExplorer {
            get {
                return ((bool)(this["OpenFilesThroughExplorer"]));
            }
            set {
                this["OpenFilesThroughExplorer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OpenFlyoutOnDrag {
            get {
                return ((bool)(this["OpenFlyoutOnDrag"]));
            }
            set {
                this["OpenFlyoutOnDrag"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OpenRecycleBinInExplorer {
            get {
                return ((bool)(this["OpenRecycleBinInExplorer"]));
            }
            set {
                this["OpenRecycleBinInExplorer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PasteClipboardTextAsFile {
            get {
                return ((bool)(this["PasteClipboardTextAsFile"]));
            }
            set {
                this["PasteClipboardTextAsFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PasteFromBackgroundMenu {
            get {
                return ((bool)(this["PasteFromBackgroundMenu"]));
            }
            set {
                this["PasteFromBackgroundMenu"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string pathDispMode {
            get {
                return ((string)(this["pathDispMode"]));
            }
            set {
                this["pathDispMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PowerToysSvgWorkaround {
            get {
                return ((bool)(this["PowerToysSvgWorkaround"]));
            }
            set {
                this["PowerToysSvgWorkaround"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-NoExit -Command \"Set-Location -LiteralPath '$CurrentPath'\"")]
        public string PowershellArguments {
            get {
                return ((string)(this["PowershellArguments"]));
            }
            set {
                this["PowershellArguments"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PreviewAutoplayMedia {
            get {
                return ((bool)(this["PreviewAutoplayMedia"]));
            }
            set {
                this["PreviewAutoplayMedia"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PreviewDownloadsCloudFiles {
            get {
                return ((bool)(this["PreviewDownloadsCloudFiles"]));
            }
            set {
                this["PreviewDownloadsCloudFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PreviewFitPdf {
            get {
                return ((bool)(this["PreviewFitPdf"]));
            }
            set {
                this["PreviewFitPdf"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double PreviewHeight {
            get {
                return ((double)(this["PreviewHeight"]));
            }
            set {
                this["PreviewHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("OC")]
        public global::Melratra.PreviewPrograms PreviewProgram {
            get {
                return ((global::Melratra.PreviewPrograms)(this["PreviewProgram"]));
            }
            set {
                this["PreviewProgram"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PreviewSmoothInterpolate {
            get {
                return ((bool)(this["PreviewSmoothInterpolate"]));
            }
            set {
                this["PreviewSmoothInterpolate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int PreviewTextMaxLength {
            get {
                return ((int)(this["PreviewTextMaxLength"]));
            }
            set {
                this["PreviewTextMaxLength"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400")]
        public double PreviewWidth {
            get {
                return ((double)(this["PreviewWidth"]));
            }
            set {
                this["PreviewWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProgramVersion {
            get {
                return ((string)(this["ProgramVersion"]));
            }
            set {
                this["ProgramVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool QWCollapseOnLostFocus {
            get {
                return ((bool)(this["QWCollapseOnLostFocus"]));
            }
            set {
                this["QWCollapseOnLostFocus"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string QWinLastPath {
            get {
                return ((string)(this["QWinLastPath"]));
            }
            set {
                this["QWinLastPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RemoveDuplicatesFromTabsHistory {
            get {
                return ((bool)(this["RemoveDuplicatesFromTabsHistory"]));
            }
            set {
                this["RemoveDuplicatesFromTabsHistory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RenameClickingOutside {
            get {
                return ((int)(this["RenameClickingOutside"]));
            }
            set {
                this["RenameClickingOutside"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RenameOnLostFocus {
            get {
                return ((bool)(this["RenameOnLostFocus"]));
            }
            set {
                this["RenameOnLostFocus"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RenameWithSecondClick {
            get {
                return ((bool)(this["RenameWithSecondClick"]));
            }
            set {
                this["RenameWithSecondClick"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ReplaceTitleBarButtons {
            get {
                return ((bool)(this["ReplaceTitleBarButtons"]));
            }
            set {
                this["ReplaceTitleBarButtons"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RestoreSession {
            get {
                return ((bool)(this["RestoreSession"]));
            }
            set {
                this["RestoreSession"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SaveAllDataContainedInDrop {
            get {
                return ((bool)(this["SaveAllDataContainedInDrop"]));
            }
            set {
                this["SaveAllDataContainedInDrop"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SaveLinkOfDroppedItem {
            get {
                return ((bool)(this["SaveLinkOfDroppedItem"]));
            }
            set {
                this["SaveLinkOfDroppedItem"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int SavedDestinationsCount {
            get {
                return ((int)(this["SavedDestinationsCount"]));
            }
            set {
                this["SavedDestinationsCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ScriptsV2 {
            get {
                return ((bool)(this["ScriptsV2"]));
            }
            set {
                this["ScriptsV2"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ScrollbarType {
            get {
                return ((int)(this["ScrollbarType"]));
            }
            set {
                this["ScrollbarType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SearchHiddenBackgroundImage {
            get {
                return ((bool)(this["SearchHiddenBackgroundImage"]));
            }
            set {
                this["SearchHiddenBackgroundImage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SelectFileAfterShellOpen {
            get {
                return ((bool)(this["SelectFileAfterShellOpen"]));
            }
            set {
                this["SelectFileAfterShellOpen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SelectFirstItem {
            get {
                return ((bool)(this["SelectFirstItem"]));
            }
            set {
                this["SelectFirstItem"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("yyyy-MM-dd HH-mm")]
        public string SentOnDateFormat {
            get {
                return ((string)(this["SentOnDateFormat"]));
            }
            set {
                this["SentOnDateFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SessionExitCode {
            get {
                return ((int)(this["SessionExitCode"]));
            }
            set {
                this["SessionExitCode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SetPathVariable {
            get {
                return ((bool)(this["SetPathVariable"]));
            }
            set {
                this["SetPathVariable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShellContextMenuSyncCascadeMenu {
            get {
                return ((bool)(this["ShellContextMenuSyncCascadeMenu"]));
            }
            set {
                this["ShellContextMenuSyncCascadeMenu"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ShellContextMenuVersion {
            get {
                return ((int)(this["ShellContextMenuVersion"]));
            }
            set {
                this["ShellContextMenuVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShellUseNewThread {
            get {
                return ((bool)(this["ShellUseNewThread"]));
            }
            set {
                this["ShellUseNewThread"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowFileAgeIndicator {
            get {
                return ((bool)(this["ShowFileAgeIndicator"]));
            }
            set {
                this["ShowFileAgeIndicator"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowFileAttributes {
            get {
                return ((bool)(this["ShowFileAttributes"]));
            }
            set {
                this["ShowFileAttributes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowFileExtension {
            get {
                return ((bool)(this["ShowFileExtension"]));
            }
            set {
                this["ShowFileExtension"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowFileStatusOnNetwork {
            get {
                return ((bool)(this["ShowFileStatusOnNetwork"]));
            }
            set {
                this["ShowFileStatusOnNetwork"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowFilesViewToolbar {
            get {
                return ((bool)(this["ShowFilesViewToolbar"]));
            }
            set {
                this["ShowFilesViewToolbar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowFolderBackgroundImage {
            get {
                return ((bool)(this["ShowFolderBackgroundImage"]));
            }
            set {
                this["ShowFolderBackgroundImage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowFolderSize {
            get {
                return ((bool)(this["ShowFolderSize"]));
            }
            set {
                this["ShowFolderSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowFolderSizeOnNetwork {
            get {
                return ((bool)(this["ShowFolderSizeOnNetwork"]));
            }
            set {
                this["ShowFolderSizeOnNetwork"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowFullPath {
            get {
                return ((bool)(this["ShowFullPath"]));
            }
            set {
                this["ShowFullPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowHiddenFiles {
            get {
                return ((bool)(this["ShowHiddenFiles"]));
            }
            set {
                this["ShowHiddenFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowHistoryInSidebar {
            get {
                return ((bool)(this["ShowHistoryInSidebar"]));
            }
            set {
                this["ShowHistoryInSidebar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowKeepFoldersOnTopToggle {
            get {
                return ((bool)(this["ShowKeepFoldersOnTopToggle"]));
            }
            set {
                this["ShowKeepFoldersOnTopToggle"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowMainToolbar {
            get {
                return ((bool)(this["ShowMainToolbar"]));
            }
            set {
                this["ShowMainToolbar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowMetadataOnNetwork {
            get {
                return ((bool)(this["ShowMetadataOnNetwork"]));
            }
            set {
                this["ShowMetadataOnNetwork"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowNetworksInSidebar {
            get {
                return ((bool)(this["ShowNetworksInSidebar"]));
            }
            set {
                this["ShowNetworksInSidebar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowNotificationInTitleBar {
            get {
                return ((bool)(this["ShowNotificationInTitleBar"]));
            }
            set {
                this["ShowNotificationInTitleBar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowNotificationOfTextOnClipboard {
            get {
                return ((bool)(this["ShowNotificationOfTextOnClipboard"]));
            }
            set {
                this["ShowNotificationOfTextOnClipboard"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowOverlayOnShellContextMenu {
            get {
                return ((bool)(this["ShowOverlayOnShellContextMenu"]));
            }
            set {
                this["ShowOverlayOnShellContextMenu"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowRenameSuggestions {
            get {
                return ((bool)(this["ShowRenameSuggestions"]));
            }
            set {
                this["ShowRenameSuggestions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowSafetyDialogs {
            get {
                return ((bool)(this["ShowSafetyDialogs"]));
            }
            set {
                this["ShowSafetyDialogs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowScriptRunConfirmationDialog {
            get {
                return ((bool)(this["ShowScriptRunConfirmationDialog"]));
            }
            set {
                this["ShowScriptRunConfirmationDialog"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowScriptsButton {
            get {
                return ((bool)(this["ShowScriptsButton"]));
            }
            set {
                this["ShowScriptsButton"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowSubfoldersCount {
            get {
                return ((bool)(this["ShowSubfoldersCount"]));
            }
            set {
                this["ShowSubfoldersCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowSystemFiles {
            get {
                return ((bool)(this["ShowSystemFiles"]));
            }
            set {
                this["ShowSystemFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowSystemTrayIcon {
            get {
                return ((bool)(this["ShowSystemTrayIcon"]));
            }
            set {
                this["ShowSystemTrayIcon"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowTaskmasterButton {
            get {
                return ((bool)(this["ShowTaskmasterButton"]));
            }
            set {
                this["ShowTaskmasterButton"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowTemporaryFiles {
            get {
                return ((bool)(this["ShowTemporaryFiles"]));
            }
            set {
                this["ShowTemporaryFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowWarningOnExtensionChange {
            get {
                return ((bool)(this["ShowWarningOnExtensionChange"]));
            }
            set {
                this["ShowWarningOnExtensionChange"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowWatcherErrors {
            get {
                return ((bool)(this["ShowWatcherErrors"]));
            }
            set {
                this["ShowWatcherErrors"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowWindowNameInTaskbar {
            get {
                return ((bool)(this["ShowWindowNameInTaskbar"]));
            }
            set {
                this["ShowWindowNameInTaskbar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public double SidebarExpandedWidth {
            get {
                return ((double)(this["SidebarExpandedWidth"]));
            }
            set {
                this["SidebarExpandedWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SingleClickOpensFile {
            get {
                return ((bool)(this["SingleClickOpensFile"]));
            }
            set {
                this["SingleClickOpensFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SingleClickOpensFolder {
            get {
                return ((bool)(this["SingleClickOpensFolder"]));
            }
            set {
                this["SingleClickOpensFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SinglePassListing {
            get {
                return ((bool)(this["SinglePassListing"]));
            }
            set {
                this["SinglePassListing"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SkipReparsePoints {
            get {
                return ((bool)(this["SkipReparsePoints"]));
            }
            set {
                this["SkipReparsePoints"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StartDragWithoutActivatingWindow {
            get {
                return ((bool)(this["StartDragWithoutActivatingWindow"]));
            }
            set {
                this["StartDragWithoutActivatingWindow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StretchAllImagesInPreview {
            get {
                return ((bool)(this["StretchAllImagesInPreview"]));
            }
            set {
                this["StretchAllImagesInPreview"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SwitchDesktopOnOpen {
            get {
                return ((bool)(this["SwitchDesktopOnOpen"]));
            }
            set {
                this["SwitchDesktopOnOpen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SwitchToNewTab {
            get {
                return ((bool)(this["SwitchToNewTab"]));
            }
            set {
                this["SwitchToNewTab"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SwitchToWindow {
            get {
                return ((bool)(this["SwitchToWindow"]));
            }
            set {
                this["SwitchToWindow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TIP_ChangingThumbSize {
            get {
                return ((bool)(this["TIP_ChangingThumbSize"]));
            }
            set {
                this["TIP_ChangingThumbSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TaskbarDisplayEnabled {
            get {
                return ((bool)(this["TaskbarDisplayEnabled"]));
            }
            set {
                this["TaskbarDisplayEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TaskmasterMode {
            get {
                return ((string)(this["TaskmasterMode"]));
            }
            set {
                this["TaskmasterMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TaskmasterTermsAccepted {
            get {
                return ((int)(this["TaskmasterTermsAccepted"]));
            }
            set {
                this["TaskmasterTermsAccepted"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TempShowNameOnlyOnRightEdge {
            get {
                return ((bool)(this["TempShowNameOnlyOnRightEdge"]));
            }
            set {
                this["TempShowNameOnlyOnRightEdge"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TempThumbsCount {
            get {
                return ((int)(this["TempThumbsCount"]));
            }
            set {
                this["TempThumbsCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-d $CurrentPath")]
        public string TerminalArguments {
            get {
                return ((string)(this["TerminalArguments"]));
            }
            set {
                this["TerminalArguments"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TextRenderMode {
            get {
                return ((int)(this["TextRenderMode"]));
            }
            set {
                this["TextRenderMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Dark")]
        public string ThemeDark {
            get {
                return ((string)(this["ThemeDark"]));
            }
            set {
                this["ThemeDark"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Light")]
        public string ThemeLight {
            get {
                return ((string)(this["ThemeLight"]));
            }
            set {
                this["ThemeLight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Light")]
        public string ThemeName {
            get {
                return ((string)(this["ThemeName"]));
            }
            set {
                this["ThemeName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ThumbBlacklistLoose {
            get {
                return ((bool)(this["ThumbBlacklistLoose"]));
            }
            set {
                this["ThumbBlacklistLoose"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ThumbnailBlacklist {
            get {
                return ((string)(this["ThumbnailBlacklist"]));
            }
            set {
                this["ThumbnailBlacklist"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("HH:mm")]
        public string TimeFormat {
            get {
                return ((string)(this["TimeFormat"]));
            }
            set {
                this["TimeFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TipBrowserPaneButtons {
            get {
                return ((bool)(this["TipBrowserPaneButtons"]));
            }
            set {
                this["TipBrowserPaneButtons"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TipMetadataSort {
            get {
                return ((bool)(this["TipMetadataSort"]));
            }
            set {
                this["TipMetadataSort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TipPreview {
            get {
                return ((bool)(this["TipPreview"]));
            }
            set {
                this["TipPreview"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TipPreviewDisabledWhenFiltering {
            get {
                return ((bool)(this["TipPreviewDisabledWhenFiltering"]));
            }
            set {
                this["TipPreviewDisabledWhenFiltering"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TipUnityShow {
            get {
                return ((bool)(this["TipUnityShow"]));
            }
            set {
                this["TipUnityShow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TipWSL {
            get {
                return ((bool)(this["TipWSL"]));
            }
            set {
                this["TipWSL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TopMost {
            get {
                return ((bool)(this["TopMost"]));
            }
            set {
                this["TopMost"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TreatDotFilesAsHidden {
            get {
                return ((bool)(this["TreatDotFilesAsHidden"]));
            }
            set {
                this["TreatDotFilesAsHidden"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TrimLeadingSpaces {
            get {
                return ((bool)(this["TrimLeadingSpaces"]));
            }
            set {
                this["TrimLeadingSpaces"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UpdateToVersionAhead {
            get {
                return ((bool)(this["UpdateToVersionAhead"]));
            }
            set {
                this["UpdateToVersionAhead"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseAcrylic {
            get {
                return ((bool)(this["UseAcrylic"]));
            }
            set {
                this["UseAcrylic"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseAcrylicMenu {
            get {
                return ((bool)(this["UseAcrylicMenu"]));
            }
            set {
                this["UseAcrylicMenu"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseAlternativeWayToRestartAsAdmin {
            get {
                return ((bool)(this["UseAlternativeWayToRestartAsAdmin"]));
            }
            set {
                this["UseAlternativeWayToRestartAsAdmin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseApplicationInsights {
            get {
                return ((bool)(this["UseApplicationInsights"]));
            }
            set {
                this["UseApplicationInsights"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseCustomComputerName {
            get {
                return ((bool)(this["UseCustomComputerName"]));
            }
            set {
                this["UseCustomComputerName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseCustomShortcuts {
            get {
                return ((bool)(this["UseCustomShortcuts"]));
            }
            set {
                this["UseCustomShortcuts"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseDoubleClickToOpenParent {
            get {
                return ((bool)(this["UseDoubleClickToOpenParent"]));
            }
            set {
                this["UseDoubleClickToOpenParent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseExplorerDialogForRename {
            get {
                return ((bool)(this["UseExplorerDialogForRename"]));
            }
            set {
                this["UseExplorerDialogForRename"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseFileAgeColor {
            get {
                return ((bool)(this["UseFileAgeColor"]));
            }
            set {
                this["UseFileAgeColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseGoogleMaps {
            get {
                return ((bool)(this["UseGoogleMaps"]));
            }
            set {
                this["UseGoogleMaps"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseHardwareRendering {
            get {
                return ((bool)(this["UseHardwareRendering"]));
            }
            set {
                this["UseHardwareRendering"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseHighResolutionScrolling {
            get {
                return ((bool)(this["UseHighResolutionScrolling"]));
            }
            set {
                this["UseHighResolutionScrolling"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseLayoutRounding {
            get {
                return ((bool)(this["UseLayoutRounding"]));
            }
            set {
                this["UseLayoutRounding"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseLocalThumbsDb {
            get {
                return ((bool)(this["UseLocalThumbsDb"]));
            }
            set {
                this["UseLocalThumbsDb"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseMebibytes {
            get {
                return ((bool)(this["UseMebibytes"]));
            }
            set {
                this["UseMebibytes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseMelratraUpdater {
            get {
                return ((bool)(this["UseMelratraUpdater"]));
            }
            set {
                this["UseMelratraUpdater"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseNewPathEdit {
            get {
                return ((bool)(this["UseNewPathEdit"]));
            }
            set {
                this["UseNewPathEdit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseNewPdfViewer {
            get {
                return ((bool)(this["UseNewPdfViewer"]));
            }
            set {
                this["UseNewPdfViewer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseOldFileOpDialogs {
            get {
                return ((bool)(this["UseOldFileOpDialogs"]));
            }
            set {
                this["UseOldFileOpDialogs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UsePdfHandler {
            get {
                return ((bool)(this["UsePdfHandler"]));
            }
            set {
                this["UsePdfHandler"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UsePerPaneWatchers {
            get {
                return ((bool)(this["UsePerPaneWatchers"]));
            }
            set {
                this["UsePerPaneWatchers"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UsePixelScrolling {
            get {
                return ((bool)(this["UsePixelScrolling"]));
            }
            set {
                this["UsePixelScrolling"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UsePreviewWindow {
            get {
                return ((bool)(this["UsePreviewWindow"]));
            }
            set {
                this["UsePreviewWindow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseQuickLook {
            get {
                return ((bool)(this["UseQuickLook"]));
            }
            set {
                this["UseQuickLook"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSecondClickToRenameTimeout {
            get {
                return ((bool)(this["UseSecondClickToRenameTimeout"]));
            }
            set {
                this["UseSecondClickToRenameTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSetDataFileDrop {
            get {
                return ((bool)(this["UseSetDataFileDrop"]));
            }
            set {
                this["UseSetDataFileDrop"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSingleNewItemButton {
            get {
                return ((bool)(this["UseSingleNewItemButton"]));
            }
            set {
                this["UseSingleNewItemButton"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSmoothScrolling {
            get {
                return ((bool)(this["UseSmoothScrolling"]));
            }
            set {
                this["UseSmoothScrolling"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSystemAccentColor {
            get {
                return ((bool)(this["UseSystemAccentColor"]));
            }
            set {
                this["UseSystemAccentColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSystemTheme {
            get {
                return ((bool)(this["UseSystemTheme"]));
            }
            set {
                this["UseSystemTheme"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseVisorHotkey {
            get {
                return ((bool)(this["UseVisorHotkey"]));
            }
            set {
                this["UseVisorHotkey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseWinEHotkey {
            get {
                return ((bool)(this["UseWinEHotkey"]));
            }
            set {
                this["UseWinEHotkey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UserPerWindowIcons {
            get {
                return ((bool)(this["UserPerWindowIcons"]));
            }
            set {
                this["UserPerWindowIcons"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int VKeyboardAllow {
            get {
                return ((int)(this["VKeyboardAllow"]));
            }
            set {
                this["VKeyboardAllow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VideoDownloadCMD {
            get {
                return ((string)(this["VideoDownloadCMD"]));
            }
            set {
                this["VideoDownloadCMD"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool WatchClipboardForPasteableText {
            get {
                return ((bool)(this["WatchClipboardForPasteableText"]));
            }
            set {
                this["WatchClipboardForPasteableText"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WindowBackgroundImageEnabled {
            get {
                return ((bool)(this["WindowBackgroundImageEnabled"]));
            }
            set {
                this["WindowBackgroundImageEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WindowPlacementFileAutomator {
            get {
                return ((string)(this["WindowPlacementFileAutomator"]));
            }
            set {
                this["WindowPlacementFileAutomator"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WindowPlacementPreview {
            get {
                return ((string)(this["WindowPlacementPreview"]));
            }
            set {
                this["WindowPlacementPreview"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WindowPlacementSearch {
            get {
                return ((string)(this["WindowPlacementSearch"]));
            }
            set {
                this["WindowPlacementSearch"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WindowPlacementSettings {
            get {
                return ((string)(this["WindowPlacementSettings"]));
            }
            set {
                this["WindowPlacementSettings"] = value;
            }
        }
    }
}
