/*
 * Output kinds that a consumer reports through GetLoggerType; only Console, Trace and File are
 * built by LoggerImpl.
 */
using System;
using System.Runtime.InteropServices;

namespace TorroVik
{
    /// <summary>
    /// 输出方式类型标识
    /// </summary>
    [Guid("8D6F0960-8CFD-44C1-AA4A-C5F94653CA79")]
    public enum LoggerConsumerType
    {
        Console,
        Trace,
        File,
        Sqlite,
        Hook,
        Rpc,
        Http,
    }
}
