/*
 * The user32 scrolling call that TLArea uses, with its RECT and region arguments. Where user32
 * does not exist (Mono on Linux and macOS), ScrollWindowEx repaints the whole window instead, so
 * the timeline still follows a scroll there.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Win32
{
	[StructLayout(LayoutKind.Sequential)]
	internal class RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;

		public RECT(Rectangle r)
		{
			left = r.Left;
			top = r.Top;
			right = r.Right;
			bottom = r.Bottom;
		}
	}

	/// <summary>The update region handle (HRGN) passed to ScrollWindowEx.</summary>
	internal enum ScrollableRegion : long
	{
		None = 0
	}

	internal static class Api
	{
		[DllImport("user32.dll", EntryPoint = "ScrollWindowEx")]
		private static extern int NativeScrollWindowEx(IntPtr hWnd, int dx, int dy, RECT prcScroll, RECT prcClip, IntPtr hrgnUpdate, RECT prcUpdate, int flags);

		public static int ScrollWindowEx(IntPtr hWnd, int dx, int dy, RECT prcScroll, RECT prcClip, ScrollableRegion hrgnUpdate, RECT prcUpdate, int flags)
		{
			try
			{
				return NativeScrollWindowEx(hWnd, dx, dy, prcScroll, prcClip, new IntPtr((long)hrgnUpdate), prcUpdate, flags);
			}
			catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
			{
				Control control = Control.FromHandle(hWnd);
				if (control != null)
					control.Invalidate();
				return 0;
			}
		}
	}
}
