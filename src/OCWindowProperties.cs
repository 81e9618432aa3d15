/*
 * Serializable per-window state that WindowsPlacementManager reads from and writes to a window's
 * JSON settings file: the dual-pane split, two LayoutProperties, pane sizes, sidebar state, window
 * type, the Win32 placement and the active browser. Handle and WindowIconGeometry carry
 * JsonIgnore, so only the stored fields round-trip, and the handle has to be set again after
 * loading. WinType is written as its enum name rather than a number.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Newtonsoft.Json;
using Vanara.PInvoke;

namespace Melratra
{
    public class OCWindowProperties : INotifyPropertyChanged
    {



        public BrowsersLayoutSplits browsersLayoutSplit { get; set; } = BrowsersLayoutSplits.Vertical;

        public LayoutProperties layout1Properties { get; set; } = new LayoutProperties();

        public LayoutProperties layout2Properties { get; set; } = new LayoutProperties();


        public double BrowserTopHeight { get; set; } = 1;
        public double BrowserBottomHeight { get; set; } = 1;

        public double BrowserLeftWidth { get; set; } = 1;

        public double BrowserRightWidth { get; set; } = 1;

        public bool ShowDualPane { get; set; } = true;

        public bool SavedDualPane { get; set; } = true;

        public double SidebarExpandedWidth { get; set; } = Melratra.Properties.Settings.Default.SidebarExpandedWidth;
        public bool IsSidebarExpanded { get; set; } = true;

        /// <summary>
        /// StringEnumConverter writes and reads the enum by name, so renaming an OCWinTypes member
        /// breaks files that were already saved.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public OCWinTypes WinType { get; set; } = Melratra.Properties.Settings.Default.DefaultWinType;



        [JsonConstructor()]
        public OCWindowProperties()
        {
            layout1Properties = new LayoutProperties();
            layout2Properties = new LayoutProperties();

        }

        [JsonIgnore]
        public IntPtr Handle { set; get; }

        private string name;

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Stored as the raw Win32 struct; files that hold the placement in the named-field format
        /// are read through WindowPlacementConverter instead.
        /// </summary>
        public User32.WINDOWPLACEMENT WindowPlacement { set; get; }

        public int ActiveBrowserNumber { get; set; } = 0;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Chooses one of three layout icons: the Single window type wins whatever the split is;
        /// otherwise the split picks DualVertical or DualHorizontal. It is not serialized because
        /// it is derived.
        /// </summary>
        [JsonIgnore]
        public System.Windows.Media.Geometry WindowIconGeometry
        {

            get
            {
                if (WinType == OCWinTypes.Single)
                {
                    return IconsHelper.GetIconGeometryForLayout("Single");
                }
                else
                {
                    if (browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
                    {
                        return IconsHelper.GetIconGeometryForLayout("DualVertical");
                    }
                    else
                    {
                        return IconsHelper.GetIconGeometryForLayout("DualHorizontal");
                    }
                }
            }
        }
    }
}
