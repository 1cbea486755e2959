/*
 * File names of system libraries, kept as constants so they can serve as DllImport attribute
 * arguments.
 */
namespace CysaTor.Win32
{
	internal static class Win32Dll
	{
		public const string Kernel = "kernel32.dll";
		public const string Gdi = "gdi32.dll";
		public const string User = "user32.dll";
		public const string Multimedia = "winmm.dll";
		public const string Shell = "shell32.dll";
	}
}
