/*
 * Runs an external executable on one image, passing its quoted path and five flags as arguments,
 * waits for it to finish, and reports whether it exited with code zero.
 */
using System.Diagnostics;

namespace EnhancementProvider
{
	public class Provider
	{
		string _pathToExecutable;

		public Provider(string pathToExecutable)
		{
			_pathToExecutable = pathToExecutable;
		}

		public bool ProcessImage(string pathSrc, bool isBackside, bool saveOrig,bool restore, bool removeRedEyes, bool enhance)
		{
			// Quoting keeps a path with spaces as one argument; this call blocks until the process
			// exits.
			Process p = Process.Start(
				CreateStartInfo(
				"\"" + pathSrc + "\"",
				isBackside,
				saveOrig,
				restore,
				removeRedEyes,
				enhance
				)
			);
			p.WaitForExit();
			bool returnValue = p.ExitCode == 0;
			p.Dispose();
			return returnValue;
		}

		ProcessStartInfo CreateStartInfo(params object[] args)
		{
			ProcessStartInfo psi = new ProcessStartInfo();
			psi.FileName = _pathToExecutable;
			psi.WindowStyle = ProcessWindowStyle.Hidden;
			foreach (object obj in args)
			{
				// Each bool becomes "True" or "False", and every value gets a trailing space.
				psi.Arguments += obj + " ";
			}
			return psi;
		}
	}
}
