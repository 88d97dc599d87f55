/*
 * Finds a running process by executable name and window title prefix, and brings its main window
 * to the front using user32 calls.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Britetec.VidosLite.ConfigManager.Utility;
public class ProcessTools
{
	[DllImport("user32", EntryPoint = "SetForegroundWindow")]
	private static extern int SetForegroundWindow(IntPtr hwnd);

	[DllImport("user32", EntryPoint = "IsIconic")]
	private static extern int IsIconic(IntPtr hwnd);

	[DllImport("user32", EntryPoint = "OpenIcon")]
	private static extern int OpenIcon(IntPtr hwnd);

	[DllImport("user32", EntryPoint = "ShowWindow")]
	private static extern int ShowWindow(IntPtr hwnd, int mode);

	public static Process GetProcess(string name, string titlePrefix)
	{
		// When nothing matches, the returned array is empty, so the loop falls through to null.
		Process[] processesByName = Process.GetProcessesByName(name);
		if (processesByName == null)
		{
			return null;
		}
		Process[] processes = processesByName;
		foreach (Process process in processes)
		{
			// The first process whose main window title starts with titlePrefix is returned. A
			// process without a window has an empty title and matches only an empty prefix.
			if (process.MainWindowTitle.StartsWith(titlePrefix))
			{
				return process;
			}
		}
		return null;
	}

	public static void ShowWindow(Process process)
	{
		try
		{
			// A zero handle means there is no main window, and nothing is done.
			if ((int)process.MainWindowHandle != 0)
			{
				if (IsIconic(process.MainWindowHandle) != 0)
				{
					// A minimized window is first shown again with mode 9 before it is brought to
					// the foreground.
					ShowWindow(process.MainWindowHandle, 9);
				}
				// Any exception is ignored, such as one from reading the handle of a process that
				// has already exited.
				SetForegroundWindow(process.MainWindowHandle);
			}
		}
		catch
		{
		}
	}
}
