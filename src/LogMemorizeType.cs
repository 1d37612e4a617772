/*
 * Enumerates log record kinds: non-debug errors, debug errors, debug errors with tracing, business
 * hints and audit entries.
 */
using System;

namespace ElteTor.Aliexpress.Common.Utility
{
    /// <summary>
    /// Log枚举定义
    /// </summary>
    [Serializable]
    public enum LogMemorizeType
    {
        /// <summary>
        /// ErrorMemorize is pinned to 0, so it is also the default value of any unset
        /// LogMemorizeType.
        /// </summary>
        [Field("", "非调试期错误记录")]
        ErrorMemorize = 0,

        [Field("", "调试状态的错误记录")]
        DebugErrorMemorize,

        [Field("", "调试状态的错误和跟踪日志")]
        DebugErrorTrack,

        [Field("", "正常的业务提示性日志记录")]
        OperationHintMemorize,

        [Field("", "正常的业务审计日志记录")]
        OperationAuditLog,
    }
}
