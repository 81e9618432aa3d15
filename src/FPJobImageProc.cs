using ImageMagick;
using Newtonsoft.Json;

namespace Melratra
{
    /// <summary>
    /// The image settings of a File Automator conversion: output format, resize, DPI, rotation,
    /// colour profile, quality and watermark. Saved as an .imageproc preset together with the
    /// rename settings. Sizes and quality are unsigned, as Magick.NET takes them.
    /// </summary>
    public class FPJobImageProc
    {
        /// <summary>
        /// The output format key, e.g. "Jpg", which is also the new extension.
        /// </summary>
        public string Format { get; set; }

        public FPJobRename FPJobRename { get; set; }

        public bool Resize { get; set; }

        public ResizeModes ResizeMode { get; set; }

        public bool ResizeLargerOnly { get; set; } = true;

        public uint Width { get; set; } = 100;

        public uint Height { get; set; } = 100;

        public PixelInterpolateMethod PixelInterpolateMethod { get; set; }

        public FilterType FilterType { get; set; }

        public bool ChangeDPI { get; set; }

        /// <summary>
        /// 0 keeps the image's own density.
        /// </summary>
        public double DPIX { get; set; }

        public double DPIY { get; set; }

        /// <summary>
        /// The value is the angle in degrees.
        /// </summary>
        public RotateModes RotateMode { get; set; }

        public bool ChangeColorProfile { get; set; }

        /// <summary>
        /// A profile has no JSON form of its own, so presets keep its ICC data instead (see
        /// ColorProfileData).
        /// </summary>
        [JsonIgnore]
        public ColorProfile ColorProfile { get; set; }

        [JsonProperty("ColorProfile")]
        private byte[] ColorProfileData
        {
            get => ColorProfile?.ToByteArray();
            set => ColorProfile = value == null ? null : new ColorProfile(value);
        }

        public bool ChangeImageQuality { get; set; }

        public uint ImageQuality { get; set; } = 100;

        public bool AddWatermark { get; set; }

        public string WatermarkText { get; set; }

        public Gravity WatermarkGravity { get; set; } = Gravity.Southwest;
    }
}
