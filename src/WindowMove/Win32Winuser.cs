/*
 * Lists the visible top-level windows with a title and moves a window, over user32.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ColorStatusExecutableAction.WindowMove
{
    public record Position(int X, int Y);

    public static class Win32Winuser
    {
        private const uint SwpNoSize = 0x0001;
        private const uint SwpNoZOrder = 0x0004;

        private delegate bool EnumWindowsProc(nint handle, nint parameter);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, nint parameter);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(nint handle);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(nint handle, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        private static extern int GetWindowTextLength(nint handle);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(nint handle, nint insertAfter, int x, int y, int width, int height, uint flags);

        public static List<nint> GetOpenWindows()
        {
            var windows = new List<nint>();
            EnumWindows((handle, parameter) =>
            {
                if (IsWindowVisible(handle) && GetWindowTextLength(handle) > 0)
                {
                    windows.Add(handle);
                }

                return true;
            }, 0);
            return windows;
        }

        public static string GetWindowTitle(nint handle)
        {
            var title = new StringBuilder(GetWindowTextLength(handle) + 1);
            GetWindowText(handle, title, title.Capacity);
            return title.ToString();
        }

        public static void SetWindowPosition(nint handle, Position position)
        {
            SetWindowPos(handle, 0, position.X, position.Y, 0, 0, SwpNoSize | SwpNoZOrder);
        }
    }
}
