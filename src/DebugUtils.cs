/*
 * Static logging and assertion helper that sends messages to up to three sinks: an in-game
 * ConsoleScript, the Unity log and a text buffer. The public Log methods format the message, Log
 * stamps it with UTC time and filters it by report level, and LogToSink writes it to each enabled
 * sink. Failed asserts skip the filter and go to both the console and the Unity log. Most entry
 * points carry Conditional("ENABLE_DEBUG_LOG"), so when that symbol is undefined their calls are
 * removed, arguments included.
 */
using System;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class DebugUtils
{
	#region Constants

	/// <summary>
	/// Ordered by severity, because Log compares these numerically; new levels must keep ascending
	/// values.
	/// </summary>
	private enum LogLevel
	{
		Debug = 0,
		Warning = 1,
		Error = 2,
		Fatal = 3
	}

	/// <summary>
	/// Each level includes every level below it. None matches no case in Log, so it silences all
	/// Log output but not asserts.
	/// </summary>
	public enum ReportLevel
	{
		None				= 0,
		Error				= 1,
		ErrorWarning		= 2,
		ErrorWarningDebug	= 3
	}

	#endregion Constants

	#region Properties

	private static DebugUtils.ReportLevel m_reportLevel = ReportLevel.Error;
	public static DebugUtils.ReportLevel Level
	{
		get { return m_reportLevel; }
		set { m_reportLevel = value; }
	}

	private static bool m_isConsoleLogEnabled = false;
	public static bool IsConsoleLogEnabled
	{
		get { return m_isConsoleLogEnabled; }
		set { m_isConsoleLogEnabled = value; }
	}

	private static bool m_isUnityLogEnabled = false;
	public static bool IsUnityLogEnabled
	{
		get { return m_isUnityLogEnabled; }
		set { m_isUnityLogEnabled = value; }
	}

	private static bool m_isBufferLogEnabled = false;
	public static bool IsBufferLogEnabled
	{
		get { return m_isBufferLogEnabled; }
		set { m_isBufferLogEnabled = value; }
	}

	private static bool m_displayAssertsVisually = false;

	/// <summary>
	/// This defaults to true. While it is true, Log treats the level as ErrorWarningDebug and
	/// LogToSink forces Unity log output, so Level and IsUnityLogEnabled only take effect once this
	/// is set false.
	/// </summary>
	private static bool m_debugLogOverride = true;
	public static bool DebugLogOverride
	{
		get { return m_debugLogOverride; }
		set { m_debugLogOverride = value; }
	}

	/// <summary>
	/// Shared by all callers. Lines written while buffering is enabled build up here and are
	/// returned together by BufferLog.
	/// </summary>
	private static StringBuilder m_debugBuffer = new StringBuilder();
	public string BufferLog
	{
		get { return m_debugBuffer.ToString(); }
	}
	#endregion Properties



	[Conditional("ENABLE_DEBUG_LOG")]
	public static void Assert(string message, params object[] messageArgs)
	{
		// Passing false makes this overload fail every time, so the message is always logged.
		Assert(false, message, false, messageArgs);
	}

	[Conditional("ENABLE_DEBUG_LOG")]
	public static void Assert(bool comparison, string message, params object[] messageArgs)
	{
		Assert(comparison, message, false, messageArgs);
	}

	[Conditional("ENABLE_DEBUG_LOG")]
	public static void FatalAssert(string message, params object[] messageArgs)
	{
		Assert(false, message, true, messageArgs);
	}

	[Conditional("ENABLE_DEBUG_LOG")]
	public static void FatalAssert(bool comparison, string message, params object[] messageArgs)
	{
		Assert(comparison, message, true, messageArgs);
	}

	private static void Assert(bool comparison, string message, bool fatal, params object[] messageArgs)
	{
		// The message is formatted only on failure, so a passing assert costs no formatting.
		if(!comparison)
		{
			string comparisonMessage = String.Format(message, messageArgs);
			string failureMessage = String.Format("{2} - ASSERT FIRED: \"{0}\"; Fatal = {1}", comparisonMessage, fatal.ToString(), DateTime.UtcNow);

			if(m_displayAssertsVisually && AssertPopupManager.IsValid)
			{
				AssertPopupManager.Instance.CreateAssertPopup(failureMessage);
			}

			// Fatal only changes the console colour and the Unity log severity; execution
			// continues after either kind of assert.
			if(!fatal)
			{
				LogToConsole(failureMessage, c_warningColor);
				Debug.LogWarning(failureMessage);
			}
			else
			{
				LogToConsole(failureMessage, c_errorColor);
				Debug.LogError(failureMessage);
			}
		}
	}

	[Conditional("ENABLE_DEBUG_LOG")]
	public static void LogDebug(string format, params object[] parameters)
	{
		// Formatting happens before level filtering, so a message that is filtered out is still
		// formatted.
		string debugMessage = string.Format(format, parameters);
		Log(LogLevel.Debug, debugMessage);
	}

	[Conditional("ENABLE_DEBUG_LOG")]
	public static void LogDebug(string message)
	{
		Log(LogLevel.Debug, message);
	}


	[Conditional("ENABLE_DEBUG_LOG")]
	public static void LogWarn(string format, params object[] parameters)
	{
		string debugMessage = string.Format(format, parameters);
		Log(LogLevel.Warning, debugMessage);
	}

	[Conditional("ENABLE_DEBUG_LOG")]
	public static void LogWarn(string message)
	{
		Log(LogLevel.Warning, message);
	}


	[Conditional("ENABLE_DEBUG_LOG")]
	public static void LogError(string format, params object[] parameters)
	{
		string debugMessage = string.Format(format, parameters);
		Log(LogLevel.Error, debugMessage);
	}

	[Conditional("ENABLE_DEBUG_LOG")]
	public static void LogError(string message)
	{
		Log(LogLevel.Error, message);
	}


	[Conditional("ENABLE_DEBUG_LOG")]
	public static void LogFatal(string format, params object[] parameters)
	{
		string debugMessage = string.Format(format, parameters);
		Log(LogLevel.Fatal, debugMessage);
	}

	[Conditional("ENABLE_DEBUG_LOG")]
	public static void LogFatal(string message)
	{
		Log(LogLevel.Fatal, message);
	}

	[Conditional("ENABLE_DEBUG_LOG")]
	private static void Log(LogLevel logLevel, string message)
	{
		// Example: with the override off and Level set to ErrorWarning, LogDebug (0) fails the
		// Warning (1) check and is dropped, while LogWarn and LogError pass.
		ReportLevel reportLevel = m_debugLogOverride ? ReportLevel.ErrorWarningDebug : m_reportLevel;
		message = string.Format("{0} - {1}", DateTime.UtcNow, message);

		switch(reportLevel)
		{
		case ReportLevel.ErrorWarningDebug:
		{
			LogToSink(logLevel, message);
			break;
		}
		case ReportLevel.ErrorWarning:
		{
			if(logLevel >= LogLevel.Warning)
				LogToSink(logLevel, message);
			break;
		}
		case ReportLevel.Error:
		{
			// Fatal (3) also passes this check, since the comparison is numeric.
			if(logLevel >= LogLevel.Error)
				LogToSink(logLevel, message);
			break;
		}
		}
	}

	[Conditional("ENABLE_DEBUG_LOG")]
	private static void LogToSink(LogLevel logLevel, string message)
	{
		//Log to the UnityConsole
		if(m_isConsoleLogEnabled)
		{
			Color logColor;
			// Fatal and Debug both fall to the default white colour here.
			switch(logLevel)
			{
				case LogLevel.Error:
				{
					logColor = c_errorColor;
					break;
				}
				case LogLevel.Warning:
				{
					logColor = c_warningColor;
					break;
				}
				default:
				{
					logColor = c_defaultColor;
					break;
				}
			}
			LogToConsole(message, logColor);
		}

		//Log To the Unity log
		if(m_isUnityLogEnabled || m_debugLogOverride)
		{
			// Fatal falls to the default branch here and is written with Debug.Log.
			switch(logLevel)
			{
				case LogLevel.Error:
				{
					Debug.LogError(message);
					break;
				}
				case LogLevel.Warning:
				{
					Debug.LogWarning(message);
					break;
				}
				default:
				{
					Debug.Log(message);
					break;
				}
			}
		}

		//Log To the debug buffer
		if(m_isBufferLogEnabled)
		{
			m_debugBuffer.AppendLine(message);
		}
	}


	private static ConsoleScript m_debugConsole;
	public static ConsoleScript DebugConsole
	{
		get
		{
			// Cache the ConsoleScript object if it isn't already
			if( m_debugConsole == null )
			{
				// A null result is not cached, so the scene is searched again on each access until
				// a ConsoleScript exists; Unity's null check also counts a destroyed console as
				// missing.
				m_debugConsole = UnityEngine.Object.FindObjectOfType(typeof(ConsoleScript)) as ConsoleScript;
			}
			return m_debugConsole;
		}
	}

	private static readonly Color c_defaultColor				= Color.white;
	private static readonly Color c_errorColor					= Color.red;
	private static readonly Color c_warningColor				= Color.yellow;

	private static void LogToConsole(string debugMessage)
	{
		LogToConsole(debugMessage, c_defaultColor);
	}

	private static void LogToConsole(string debugMessage, Color logColor)
	{
		// Console output is skipped without notice when no ConsoleScript is in the scene.
		if(DebugConsole != null)
		{
			DebugConsole.Print(debugMessage, logColor);
		}
	}

	//only log errors if its a debug build
	public static void LogErrorToEditorConsole(string debugMessage)
	{
		// log debug error only if its a debug build
		if(Debug.isDebugBuild)
		{
			// These two ignore the report level, the sink flags and the Conditional symbol.
			Debug.LogError(debugMessage);
		}
	}

	//only log warning if its a debug build
	public static void LogWarningToEditorConsole(string debugMessage)
	{
		// log debug warning only if its a debug build
		if(Debug.isDebugBuild)
		{
			Debug.LogWarning(debugMessage);
		}
	}
}
