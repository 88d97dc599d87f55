/*
 * The default bounds of a window
 * (left, top, width, height) that Config.RestoreDialogRect falls back to.
 */
namespace Britetec.VidosLite.ConfigManager.Utility
{
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;

        public Rect(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }
    }
}
