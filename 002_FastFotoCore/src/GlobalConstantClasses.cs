/*
 * Gathers shared helpers: an NLog wrapper, a USB identity matcher, a polling detector base class,
 * a scan-launch gate and string and year checks. Each Log method names its logger after a stream
 * string, and some append the caller's stack trace. Log also logs unhandled exceptions, once any
 * Log member has been touched. ScannerDetector polls a subclass's connection check on a timer
 * until the first success, then stops and raises its event. StartDetecting must be called again to
 * resume polling.
 */
using System;
using System.Timers;
using FastFotoCore.Config;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.Localization;
using FastFotoCore.ScanJob;
using FastFotoCore.Ui;
using NLog;
using NLog.Config;
using NLog.Targets;

public class ProjectVersion
{
	public const string productVersion = "1.6.0";
}

namespace FastFotoCore
{
	public static class Log
	{
		/// <summary>
		/// A static constructor runs just before the first use of any Log member, so unhandled
		/// exceptions are logged only once Log has been used at least once.
		/// </summary>
		static Log()
		{
			AppDomain.CurrentDomain.UnhandledException += ExceptionHandler;
		}

		/// <summary>
		/// Does not throw; a false condition is only logged, at Error level, under the "assert"
		/// logger with the caller's stack appended.
		/// </summary>
		public static void Assert(bool condition, string message, params object[] formatArgs)
		{
			if (!condition)
			{
				LogInternal((logger, format) => logger.Error(format, formatArgs), logType: "assert", message: message, printFullStack: true);
			}
		}

		public static void Trace(string stream, string message, params object[] formatArgs)
		{
			LogInternal((logger, format) => logger.Trace(format, formatArgs), logType: stream, message: message);
		}

		public static void Debug(string stream, string message, params object[] formatArgs)
		{
			LogInternal((logger, format) => logger.Debug(format, formatArgs), logType :stream, message: message);
		}

		public static void Info(string stream, string message, params object[] formatArgs)
		{
			LogInternal((logger, format) => logger.Info(format, formatArgs), logType: stream, message: message);
		}

		public static void Warn(string stream, string message, params object[] formatArgs)
		{
			LogInternal((logger, format) => logger.Warn(format, formatArgs), logType: stream, message: message);
		}

		public static void Error(string stream, string message, params object[] formatArgs)
		{
			LogInternal((logger, format) => logger.Error(format, formatArgs), logType: stream, message: message);
		}

		/// <summary>
		/// Exception overloads log under the "exception" logger without the extra stack, leaving
		/// the trace to NLog's exception output.
		/// </summary>
		public static void Error(Exception exception, string message, params object[] formatArgs)
		{
			LogInternal((logger, format) => logger.Error(exception, format, formatArgs), logType: "exception", message: message);
		}

		public static void Fatal(string stream, string message, params object[] formatArgs)
		{
			LogInternal((logger, format) => logger.Fatal(format, formatArgs), logType: stream, message: message, printFullStack: true);
		}

		public static void Fatal(Exception exception, string message, params object[] formatArgs)
		{
			LogInternal((logger, format) => logger.Fatal(exception, format, formatArgs), logType: "exception", message: message);
		}

		/// <summary>
		/// The logger comes from LogManager by the logType name. The message, plus any stack text,
		/// is handed to the callback as the format string, and each public overload's formatArgs
		/// are applied to it there.
		/// </summary>
		private static void LogInternal(Action<NLog.Logger, string> callback, string logType, string message, bool printFullStack = false)
		{
            var logger = LogManager.GetLogger(logType);
			var stackTrace = "";
			if(printFullStack)
			{
				stackTrace = (new System.Diagnostics.StackTrace(true)).ToString();
				// Counts newlines and cuts after the second one, which drops the frames for
				// LogInternal and the Log method that called it. For example, "at LogInternal\n at
				// Assert\n at Caller" becomes " at Caller". A trace with fewer than two newlines
				// is kept whole.
				var numberOfLinesToSkip = 0;
				for(var i = 0; i < stackTrace.Length; ++i)
				{
					numberOfLinesToSkip = (stackTrace[i] == '\n') ? (numberOfLinesToSkip + 1) : numberOfLinesToSkip;
					if(numberOfLinesToSkip == 2)
					{
						stackTrace = stackTrace.Substring(i+1);
						break;
					}
				}
			}

			// Without printFullStack the stack text is empty, so the message just gains a trailing
			// newline.
			var formattedMessage = message + "\n" + stackTrace;
			callback(logger, formattedMessage);
		}

		private static void ExceptionHandler(object sender, UnhandledExceptionEventArgs args)
		{
			var exception = (Exception)args.ExceptionObject;
            LogInternal((logger, format) => logger?.Fatal(exception, format), logType: "exception", message: "Unhandled Exception", printFullStack: true);
		}
	}

	/// <summary>
	/// Identifies a device by integer vendor and product IDs, which are rendered as four uppercase
	/// hex digits for string matching.
	/// </summary>
	public class ScannerRegistryInfo
	{
		private int _vendorId;
		private int _productId;

		public ScannerRegistryInfo(int vendorId, int productId)
		{
			_vendorId = vendorId;
			_productId = productId;
		}

		public int vendorId
		{
			get
			{
				return _vendorId;
			}
		}

		public int productId
		{
			get
			{
				return _productId;
			}
		}

		/// <summary>
		/// The device's USB identity, e.g. "VID_04B8&amp;PID_015F".
		/// </summary>
		public string modelId
		{
			get
			{
				// With X4, a vendorId of 1208 becomes "04B8".
				return string.Format("VID_{0}&PID_{1}", _vendorId.ToString("X4"), _productId.ToString("X4"));
			}
		}

		/// <summary>
		/// True when both the VID and PID parts appear anywhere in the entry, in either order.
		/// Contains is case-sensitive here, so "vid_04b8" would not match.
		/// </summary>
		public bool IsRegistryEntryMatching(string registryEntry)
		{
			string vendorIdName = string.Format("VID_{0}", _vendorId.ToString("X4"));
			string productIdName = string.Format("PID_{0}", _productId.ToString("X4"));
			return registryEntry.Contains(productIdName) && registryEntry.Contains(vendorIdName);
		}
	}

	/// <summary>
	/// Polling begins in the base constructor, so the override of GetIsDeviceConnected is then
	/// called from timer pool threads.
	/// </summary>
	public abstract class ScannerDetector
	{
		/// <summary>
		/// An empty handler is attached at the start, so the event can be invoked without a null
		/// check.
		/// </summary>
		public event Action eventOnDeviceDetected = () => { };

		private Timer _timer;
		private bool _isDetecting;

		protected ScannerDetector(double detectingInterval)
		{
			_timer = new Timer() { Interval = detectingInterval };
			StartDetecting();
		}

		/// <summary>
		/// The flag makes start and stop idempotent, so OnTimerTick is never subscribed twice,
		/// which would run two checks per tick.
		/// </summary>
		public void StartDetecting()
		{
			if (!_isDetecting)
			{
				_isDetecting = true;
				_timer.Elapsed += OnTimerTick;
				_timer.Start();
			}
		}
		public void StopDetecting()
		{
			if (_isDetecting)
			{
				_isDetecting = false;
				_timer.Elapsed -= OnTimerTick;
				_timer.Stop();
			}
		}

		protected abstract bool GetIsDeviceConnected();

		public bool IsDeviceConnected()
		{
			return GetIsDeviceConnected();
		}

		private void OnTimerTick(object sender, EventArgs eventArgs)
		{
			// Ticks can overlap on pool threads: the lock and the flag let only the first report.
			lock (_timer)
			{
				// StopDetecting clears the flag inside the lock, so ticks already queued see false
				// and skip. The event is raised on a pool thread while the lock is held.
				if (_isDetecting && IsDeviceConnected())
				{
					StopDetecting();
					eventOnDeviceDetected();
				}
			}
		}
	}

	/// <summary>
	/// The static flags are set elsewhere while a photo is rotated, deleted or cropped; any true
	/// flag blocks a scan launch.
	/// </summary>
	public class LaunchUtility
	{
		public static volatile bool isPhotoRotating = false;
		public static volatile bool isPhotoDeleting = false;
		public static volatile bool isCropModeEnable = false;

		private static bool _canLaunchScanning
		{
			get
			{
				return !isPhotoRotating &&
					!isPhotoDeleting &&
					!isCropModeEnable &&
					!UiManager.instance.GetIsWindowOpen(UiWindowName.windowFacebookShare) &&
					!UiManager.instance.GetIsWindowOpen(UiWindowName.windowEnchancementProgress) &&
					!UiManager.instance.GetIsWindowOpen(UiWindowName.windowAddDateTag) &&
					!UiManager.instance.GetIsWindowOpen(UiWindowName.windowDropbox) &&
					!UiManager.instance.GetIsWindowOpen(UiWindowName.windowBrowser) &&
					!UiManager.instance.GetIsWindowOpen(UiWindowName.windowGoogleDrive);
			}
		}

		/// <summary>
		/// Once the gate allows a launch, the main and cancel windows are hidden first. Then a
		/// shown repeat view only switches to progress, or a new launch happens only when no scan
		/// job exists. If a job exists and no repeat view is shown, nothing further happens.
		/// </summary>
		public static void StartScan()
		{
			if (_canLaunchScanning)
			{
				UiManager.instance.HideWindow(UiWindowName.windowMain);
				UiManager.instance.HideWindow(UiWindowName.windowCancel);
				if (UiManager.instance.GetIsViewShownOnWindow(UiViewName.viewScanRepeat, UiWindowName.windowScan))
				{
					Log.Debug("push_button", "LaunchUtility: ShowView(UiViewName.viewScanProgress)");
					UiManager.instance.ShowView(UiViewName.viewScanProgress, UiWindowName.windowScan);
				}
				else if (BaseScanJob.currentScanJob == null)
				{
					// Unsaved settings trigger a cancel prompt instead of closing settings, yet
					// the launch below still proceeds.
					if (UiManager.instance.GetIsWindowOpen(UiWindowName.windowSettings) && ConfigManager.isConfigChanged)
					{
						UiManager.instance.ShowWindow(UiWindowName.windowCancel, DialogCancelType.CancelSettingsChanges);
					}
					else if (!ConfigManager.isConfigChanged)
					{
						UiManager.instance.HideWindow(UiWindowName.windowSettings);
					}

					// When a file name must be entered first, the name view is shown and no job is
					// started here.
					if (ConfigManager.shouldShowViewNameFile)
					{
						Log.Debug("push_button", "LaunchUtility: ShowView({0})", UiViewName.viewScanNameFile);
						UiManager.instance.ShowView(UiViewName.viewScanNameFile, UiWindowName.windowScan);
					}
					else if (ScanJob.ScanJob.StartScanJob() != null)
					{
						Log.Debug("push_button", "LaunchUtility: ShowView({0})", UiViewName.viewScanProgress);
						UiManager.instance.ShowView(UiViewName.viewScanProgress, UiWindowName.windowScan);
					}

					UiManager.instance.ShowWindow(UiWindowName.windowScan);
				}
			}
			else
			{
				ErrorMessageDialog.ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("message_photo_being_processed"));
			}
		}
	}

	public static class StringUtility
	{
		/// <summary>
		/// After each removal the search restarts from the start, so copies formed by a removal
		/// also go. For example, removing "ab" from "aabb" gives "ab", then "". Substrings are
		/// handled in the given order.
		/// </summary>
		public static string RemoveAllSubstrings(string stringRemoveFrom, params string[] substrings)
		{
			var newString = stringRemoveFrom;
			foreach (var substring in substrings) {
				var indexOfSubstring = newString.IndexOf(substring);
				while (indexOfSubstring >= 0)
				{
					newString = newString.Remove(indexOfSubstring, substring.Length);
					indexOfSubstring = newString.IndexOf(substring);
				}
			}
			return newString;
		}

		/// <summary>
		/// Collapses each run of back-to-back copies into one and keeps copies that are apart. For
		/// example, "a--b" with "-" gives "a-b", while "-a-" is kept. A next copy counts as
		/// adjacent when it starts exactly where the current one ends.
		/// </summary>
		public static string RemoveRepeatedSubstringCopies(string stringRemoveFrom, params string[] substrings)
		{
			var newString = stringRemoveFrom;
			foreach (var substring in substrings) {
				var indexOfSubstring = newString.IndexOf(substring);
				while (indexOfSubstring >= 0)
				{
					var indexOfNextSubstring = newString.IndexOf(substring, indexOfSubstring + 1);
					while (indexOfNextSubstring >= 0 && indexOfSubstring == indexOfNextSubstring - substring.Length)
					{
						newString = newString.Remove(indexOfNextSubstring, substring.Length);
						indexOfNextSubstring = newString.IndexOf(substring, indexOfSubstring + 1);
					}
					indexOfSubstring = indexOfNextSubstring;
				}
			}
			return newString;
		}

		/// <summary>
		/// Accepts a four-digit year from 1 to the current year, or a decade such as "1980s".
		/// "1985s" fails because 1985 % 10 is 5, and "0000" fails the &gt; 0 test. The upper bound
		/// follows the clock, so results can change over time.
		/// </summary>
		public static bool IsYearValid(string strYear)
		{
			var isValid = false;
			if (!String.IsNullOrEmpty(strYear))
			{
				if (strYear.Length == 4)
				{
					var year = 0;
					if (Int32.TryParse(strYear, out year))
					{
						isValid = year > 0 && year <= DateTime.Now.Year;
					}
				}
				else if (strYear.Length == 5 && strYear[4] == 's')
				{
					var year = 0;
					if (Int32.TryParse(strYear.Substring(0, 4), out year))
					{
						var isPositiveYear = year > 0 && year <= DateTime.Now.Year;
						isValid = isPositiveYear && ((year % 10) == 0);
					}
				}
			}
			return isValid;
		}
	}
}
