using System;
using System.Diagnostics;

namespace CysaTor.WindowsForms
{
	public static class ShellHelper
	{
		/// <summary>
		/// Opens a folder, a file, a URL or a mailto: URI with the handler the platform has for it:
		/// the shell on Windows, xdg-open elsewhere (there Process.Start cannot open these itself).
		/// </summary>
		public static void Execute(string pathOrUri)
		{
			if (pathOrUri == null)
			{
				throw new ArgumentNullException("pathOrUri");
			}

			ProcessStartInfo startInfo;
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				startInfo = new ProcessStartInfo(pathOrUri) { UseShellExecute = true };
			}
			else
			{
				startInfo = new ProcessStartInfo("xdg-open", "\"" + pathOrUri.Replace("\"", "\\\"") + "\"") { UseShellExecute = false };
			}
			using (Process.Start(startInfo))
			{
			}
		}
	}
}
