/*
 * A watched region of the screen: its place and size, what to look for in it, the actions to run
 * when it matches, and its last screenshot. Its settings are stored as JSON; its match state and
 * screenshot are not.
 */
using Obvozo.Fundamental;
using System.Drawing;
using System.Text.Json.Serialization;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace ColorStatusExecutableAction
{
    public class Area : BindingBase
    {
        /// <summary>
        /// The width of the area selector's frame, which is left out of the screenshot.
        /// </summary>
        public const int FrameThickness = 2;

        private string title = "Area";
        public string Title { get => title; set => SetAndRaise(ref title, value); }

        private bool enabled = true;
        public bool Enabled { get => enabled; set => SetAndRaise(ref enabled, value); }

        private bool handleImage;
        public bool HandleImage { get => handleImage; set => SetAndRaise(ref handleImage, value); }

        // Place and size of the area selector window, in device independent units.
        private double left = 100;
        public double Left { get => left; set => SetAndRaise(ref left, value); }

        private double top = 100;
        public double Top { get => top; set => SetAndRaise(ref top, value); }

        private double width = 200;
        public double Width { get => width; set => SetAndRaise(ref width, value); }

        private double height = 100;
        public double Height { get => height; set => SetAndRaise(ref height, value); }

        private Color monitorColor = Colors.Red;
        [JsonIgnore]
        public Color MonitorColor
        {
            get => monitorColor;
            set { SetAndRaise(ref monitorColor, value); OnPropertyChanged(nameof(MonitorDrawingColor)); }
        }

        /// <summary>
        /// The monitor colour as text such as "#FFFF0000", the form it is stored in.
        /// </summary>
        public string MonitorColorText
        {
            get => MonitorColor.ToString();
            set => MonitorColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(value);
        }

        [JsonIgnore]
        public System.Drawing.Color MonitorDrawingColor => System.Drawing.Color.FromArgb(MonitorColor.A, MonitorColor.R, MonitorColor.G, MonitorColor.B);

        private bool monitorColorEnabled = true;
        public bool MonitorColorEnabled { get => monitorColorEnabled; set => SetAndRaise(ref monitorColorEnabled, value); }

        /// <summary>
        /// The texts to look for, one a line.
        /// </summary>
        private string monitorTexts = "";
        public string MonitorTexts { get => monitorTexts; set => SetAndRaise(ref monitorTexts, value); }

        private bool monitorTextsEnabled;
        public bool MonitorTextsEnabled { get => monitorTextsEnabled; set => SetAndRaise(ref monitorTextsEnabled, value); }

        /// <summary>
        /// Milliseconds an area must go on matching before it counts as matched.
        /// </summary>
        private int matchDelay;
        public int MatchDelay { get => matchDelay; set => SetAndRaise(ref matchDelay, value); }

        public ActionSelection OnMatchDoActions { get; set; } = new();

        private DateTime? matchAt;
        [JsonIgnore]
        public DateTime? MatchAt { get => matchAt; set => SetAndRaise(ref matchAt, value); }

        private bool matched;
        [JsonIgnore]
        public bool Matched { get => matched; set => SetAndRaise(ref matched, value); }

        [JsonIgnore]
        public Bitmap MonitorAreaScreenshot { get; private set; }

        /// <summary>
        /// Copies the screen inside the area selector's frame.
        /// </summary>
        public void TakeScreenshot()
        {
            float scale;
            using (var desktop = Graphics.FromHwnd(IntPtr.Zero))
            {
                scale = desktop.DpiX / 96f;
            }

            var bitmap = new Bitmap((int)((Width - 2 * FrameThickness) * scale), (int)((Height - 2 * FrameThickness) * scale));
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen((int)((Left + FrameThickness) * scale), (int)((Top + FrameThickness) * scale), 0, 0, bitmap.Size);
            }

            var old = MonitorAreaScreenshot;
            MonitorAreaScreenshot = bitmap;
            old?.Dispose();
        }

        /// <summary>
        /// Puts the area back to its first place and size, and its watch settings back to their
        /// first values.
        /// </summary>
        public void Reset(bool resetPlace, bool resetMonitoring)
        {
            var initial = new Area();
            if (resetPlace)
            {
                (Left, Top, Width, Height) = (initial.Left, initial.Top, initial.Width, initial.Height);
            }

            if (resetMonitoring)
            {
                (MonitorColor, MonitorColorEnabled, MonitorTexts, MonitorTextsEnabled, MatchDelay) =
                    (initial.MonitorColor, initial.MonitorColorEnabled, initial.MonitorTexts, initial.MonitorTextsEnabled, initial.MatchDelay);
            }
        }
    }
}
