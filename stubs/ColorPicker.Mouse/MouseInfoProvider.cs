// Stand-in for the ColorPicker library's mouse info provider (no registry serves it): follows the
// mouse over user32 and gdi32, reports its position and the colour of the screen pixel under it,
// and ends at a primary press, a secondary release or the Esc key.
using System.Drawing;
using System.Runtime.InteropServices;

namespace ColorPicker.Mouse
{
    public class MouseInfoProvider
    {
        private const int VkLeftButton = 0x01;
        private const int VkRightButton = 0x02;
        private const int VkEscape = 0x1B;

        public event EventHandler<Color> MouseColorChanged;
        public event EventHandler<Point> MousePositionChanged;
        public event EventHandler OnMouseDown;
        public event EventHandler OnSecondaryMouseUp;
        public event Action<object> OnEscKeyDown;

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out Point point);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int virtualKey);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr window);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr window, IntPtr dc);

        [DllImport("gdi32.dll")]
        private static extern uint GetPixel(IntPtr dc, int x, int y);

        private static bool IsDown(int virtualKey) => (GetAsyncKeyState(virtualKey) & 0x8000) != 0;

        public void Start()
        {
            Task.Run(async () =>
            {
                var lastPosition = new Point(int.MinValue, int.MinValue);
                var secondaryDown = false;
                while (true)
                {
                    GetCursorPos(out var position);
                    if (position != lastPosition)
                    {
                        lastPosition = position;
                        MousePositionChanged?.Invoke(this, position);
                        var dc = GetDC(IntPtr.Zero);
                        var pixel = GetPixel(dc, position.X, position.Y);
                        ReleaseDC(IntPtr.Zero, dc);
                        // GetPixel answers 0x00BBGGRR.
                        MouseColorChanged?.Invoke(this, Color.FromArgb((int)(pixel & 0xFF), (int)((pixel >> 8) & 0xFF), (int)((pixel >> 16) & 0xFF)));
                    }

                    if (IsDown(VkLeftButton))
                    {
                        OnMouseDown?.Invoke(this, EventArgs.Empty);
                        return;
                    }

                    if (secondaryDown && !IsDown(VkRightButton))
                    {
                        OnSecondaryMouseUp?.Invoke(this, EventArgs.Empty);
                        return;
                    }

                    if (IsDown(VkEscape))
                    {
                        OnEscKeyDown?.Invoke(this);
                        return;
                    }

                    secondaryDown = IsDown(VkRightButton);
                    await Task.Delay(30).ConfigureAwait(false);
                }
            });
        }
    }
}
