/*
 * Named NLog loggers cached in a static dictionary, plus small wrappers that write a message only
 * when the logger is non-null and its level is enabled.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace CommUtil
{
  public class ESLog
  {
    #region const field

    /// <summary>
    /// Logger names meant to be passed to GetLogger.
    /// </summary>
    public const String LOG_SERAIL = "SERAIL";
    public const String LOG_GUI = "GUI";
    public const String LOG_SYSTEM = "SYSTEM";
    public const String LOG_SYSTEM_UTIL = "SYS_UTIL";
    public const String LOG_INTERNET = "INTERNET";
    public const String LOG_ZWAVE = "ZWAVE";
    public const String LOG_SNIFFER = "=SNIFFER";

    #endregion

    private static IDictionary<String, ILogger> mLoggerHash;

    static ESLog()
    {
      mLoggerHash = new Dictionary<String, ILogger>();
    }

    /// <summary>
    /// Get logger instance
    /// </summary>
    /// <param name="key">Logger name</param>
    /// <returns>Logger instance</returns>
    public static ILogger GetLogger(String key)
    {
      ILogger result = null;
      // Returns null for a name rejected by StringUtil.IsStrNull. Each name is looked up in NLog
      // once. The result is stored even when LogManager threw and left it null, so later calls for
      // that name return the cached null.
      if (!StringUtil.IsStrNull(key))
      {
        if (!mLoggerHash.TryGetValue(key, out result))
        {
          try
          {
            result = LogManager.GetLogger(key);
          }
          catch (Exception) { }

          mLoggerHash[key] = result;
        }
      }

      return result;
    }


    public static void LogException(ILogger logger, Exception e)
    {
      LogException(logger, e.Message, e);
    }

    /// <summary>
    /// Logs at Warn level, not Error, and does nothing when either the exception or the logger is
    /// null.
    /// </summary>
    public static void LogException(ILogger logger, String msg, Exception e)
    {
      if (e != null && logger != null)
      {
        if (logger.IsWarnEnabled)
        {
          logger.Warn(e, msg);
        }
      }
    }

    public static void LogDebug(ILogger logger, String msg)
    {
    }

    /// <summary>
    /// Writes at Info level only when a logger is given and that level is enabled.
    /// </summary>
    public static void LogInfo(ILogger logger, String msg)
    {
      if (logger != null)
      {
        if (logger.IsInfoEnabled)
        {
          logger.Info(msg);
        }
      }
    }

  }
}
