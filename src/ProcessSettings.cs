/*
 * Carries the options for one processing run as public fields, using ImageMagick types for
 * interpolation, filter, color profile and watermark placement. A new instance switches off every
 * optional step: each b-prefixed flag and CMDRedirect start false, and Rotate starts at R0.
 */
using ImageMagick;
using System;
using System.Xml.Serialization;

namespace Melratra
{
    public class ProcessSettings
    {
        public Tuple<string, string> Operation;

        public bool bSequentialNumberFiles = false;
        public int SequentialNumberFilesStart = 1;

        public bool bResize = false;
        public int Width = 100;
        public int Height = 100;
        public PixelInterpolateMethod pixelInterpolateMethod = PixelInterpolateMethod.Nearest;
        public FilterType filterType = FilterType.Undefined;
        public ResizeModeEnum ResizeMode = ResizeModeEnum.Exact;
        public bool ResizeLargerOnly = true;

        public bool bChangeDPI = false;
        public double DPIX = 0;
        public double DPIY = 0;

        public RotateModeEnum Rotate = RotateModeEnum.R0;

        public bool bChangeColorProfile = false;
        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public ColorProfile ImageColorProfile;

        public bool bChangeImageQuality = false;
        public int ImageQuality = 100;

        public bool bAddWatermark = false;
        public string WatermarkText = "";
        public Gravity WatermarkGravity = Gravity.Center;

        public string ReplacementForInvalid = "_";

        public bool CMDRedirect = false;
    }
}
