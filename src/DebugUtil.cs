/*
 * Logging front end over UnityEngine.Debug. Each message carries a bit-flag type and is written
 * only when that bit is set in filterParam and EnableLog is on. Errors are also passed to Func
 * when EnableSend is set and Func is assigned, even while EnableLog is off. Network logs can be
 * narrowed further to a list of protocol IDs.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugUtil
{
    /// <summary>
    /// Bit flags combined with OR; the default filterParam, int.MaxValue, has every one of them
    /// set.
    /// </summary>
    public const int FILTER_WWW = 1;
    public const int FILTER_NETWORK = 2;
    public const int FILTER_MODULE = 4;
    public const int FILTER_TEMP = 8;

    public class LOGTYPE
    {
        public const int GAME_LOADER = FILTER_MODULE;
    }


    public static bool EnableLog = true;

	//设定要过滤(FILTER_WWW | FILTER_NETWORK)内容
	public static int filterParam = int.MaxValue;

    //编辑器调用这个函数写文件
    public delegate void sendToServerFunc(string message);

    public static sendToServerFunc Func;

    public static bool EnableSend = false;

    //这个列表表示只监视以下协议ID的枚举值，如果是空则全部枚举
    public static List<int> protobufIdFilters = null;

    public static void Log(System.Object message, int logType = DebugUtil.FILTER_MODULE)
    {
        Log(message, null, logType);
    }

    public static void LogNetWork(string protoMsg, int protoId)
    {
        if (!EnableLog)
            return;
        if ((filterParam & FILTER_NETWORK) == 0)
            return;
        if (protobufIdFilters == null)
        {
            Debug.Log(protoMsg);
            return;
        }

        // Only a null list lets every ID through; otherwise protoId must appear in it. Example:
        // with filters [3, 7], ID 7 is logged and 5 is not.
        if (protobufIdFilters.IndexOf(protoId) < 0)
            return;
        Debug.Log(protoMsg);
    }

    public static void Log(System.Object message, Object context, int logType = DebugUtil.FILTER_MODULE)
    {
        // Example: logType FILTER_WWW (1) with filterParam 6 gives 1 & 6 = 0, so the message is
        // dropped.
        if ((filterParam & logType) > 0 && EnableLog)
        {
            Debug.Log(message, context);
        }
    }

    public static void LogError(System.Object message, int logType = DebugUtil.FILTER_MODULE)
    {
        LogError(message, null, logType);
    }

    public static void LogError(System.Object message, Object context, int logType = DebugUtil.FILTER_MODULE)
    {
        if ((filterParam & logType) > 0)
        {
            if (EnableLog)
            {
                Debug.LogError(message, context);
            }
            // Sending depends only on the filter bit, EnableSend and Func, not on EnableLog.
            if (EnableSend && Func != null)
            {
                Func(message.ToString());
            }
        }
    }

    public static void LogWarning(System.Object message, int logType = DebugUtil.FILTER_MODULE)
    {
        LogWarning(message, null, logType);
    }

    public static void LogWarning(System.Object message, Object context, int logType = DebugUtil.FILTER_MODULE)
    {
        if ((filterParam & logType) > 0 && EnableLog)
        {
            Debug.LogWarning(message, context);
        }
    }
}

/// <summary>
/// LogType and LogLevel expose DebugUtil flags under top-level names.
/// </summary>
public class LogType
{
    public const int GAME_LOADER = DebugUtil.LOGTYPE.GAME_LOADER;
}

public class LogLevel
{
    public const int Dev_Core = DebugUtil.FILTER_MODULE;
}
