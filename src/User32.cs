/*
 * Declares the Win32 PostMessage import and private window message codes, each an offset from
 * WM_USER (0x0400), for posting requests to a native window without waiting.
 */
using System;
using System.Runtime.InteropServices;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
	public static class User32
	{
		[DllImport("user32.dll", EntryPoint = "PostMessage")]
		public static extern int PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

		public static uint WM_USER = 0x0400;
		public static uint WM_ADD_REMOVE = WM_USER + 100;
		public static uint WM_MINIMIZE_CONTROL = WM_USER + 101;
		public static uint WM_MAXIMIZE_CONTROL = WM_USER + 102;
		public static uint WM_FOCUS_TO_ACAD = WM_USER + 103;
	}
}
