/*
 * Wraps Unity's Debug logging with composite formatting. With no arguments, or a null array, the
 * text is logged as is, so braces in a plain message do not throw.
 */
using UnityEngine;

namespace Mivador
{
    /// <summary>
    /// 日志: 带格式参数的Debug.Log封装
    /// </summary>
    public static class Logging
    {
        public static void Log(string format, params object[] args)
        {
            Debug.Log(Format(format, args));
        }

        public static void LogWarning(string format, params object[] args)
        {
            Debug.LogWarning(Format(format, args));
        }

        public static void LogError(string format, params object[] args)
        {
            Debug.LogError(Format(format, args));
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
