/*
 * Lets a windowed process borrow its parent's console for text output and then release it.
 * AttachConsole joins the parent process console and switches output to UTF-8 only if that attach
 * succeeds. DetachConsole belongs after all writes: it sends Enter to the console window and then
 * frees the console.
 */
using System.Runtime.InteropServices;
using System.Text;
using System;

namespace SetupLanbero
{
	// https://msdn.microsoft.com/en-us/library/windows/desktop/ms682010.aspx
	internal static class ConsoleManager
	{
		internal const int ATTACH_PARENT_PROCESS = -1;
		internal const uint WM_CHAR = 0x0102;
		internal const int VK_RETURN = 0x0D;
		internal const int WM_KEYDOWN = 0x0100;

		internal static void AttachConsole()
		{
			if (AttachConsole(ATTACH_PARENT_PROCESS))
			{
				Console.OutputEncoding = Encoding.UTF8;
				Console.WriteLine();
			}
		}

		internal static void DetachConsole()
		{
			var hwnd = GetConsoleWindow();

			if (hwnd != IntPtr.Zero)
			{
				// WM_CHAR carrying VK_RETURN delivers an Enter character to the console window
				// before the console is freed.
				_ = SendMessage(hwnd, WM_CHAR, (IntPtr)VK_RETURN, IntPtr.Zero);
			}

			_ = FreeConsole();
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool FreeConsole();

		[DllImport("kernel32.dll")]
		private static extern IntPtr GetConsoleWindow();

		[DllImport("user32.dll")]
		private static extern int SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll")]
		private static extern bool AttachConsole(int dwProcessId);
	}
}
