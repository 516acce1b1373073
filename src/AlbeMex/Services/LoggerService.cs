/*
 * Sends timestamped error text to a logger from SIPSorcery's LogFactory, and reports an
 * exception's type and public property values through PrintExceptionDetails.
 */
using Microsoft.Extensions.Logging;
using Sentry;
using SIPSorcery;
using System;
using System.IO.Pipes;
using System.Net.Http;

namespace AlbeMex.Services;

public class LoggerService
{
    private static readonly ILogger Logger = SIPSorcery.LogFactory.CreateLogger<LoggerService>();
    public void Debug(object value)
    {
    }

    public void Info(string value)
    {
    }

    public void Error(string value)
    {
        // Prefixes the local time, in yyyy-MM-dd HH:mm:ss.fff form, inside square brackets.
        var valueWithTimeStamp = FormatTimestampWithMessage(value);
        Logger.LogError(valueWithTimeStamp);
    }

    public void DumpJson(object value)
    {
    }

    /// <summary>
    /// The exception's full type name is logged through Error before the property loop runs.
    /// </summary>
    public void PrintExceptionDetails(Exception exception)
    {
        // 获取异常的类型
        Type exceptionType = exception.GetType();
    
        // 输出异常类型名称
        Error($"Exception type: {exceptionType.FullName}");
    
        // 遍历异常的所有属性
        var properties = exceptionType.GetProperties();
        // Walks every public property found by reflection. A getter that throws is reported to
        // Sentry with the property name, and the loop carries on.
        foreach (var property in properties)
        {
            try
            {
                // 获取属性的值
                // 注意：这里的GetValue方法调用可能会失败，因为某些属性（如只读属性）可能没有公共的getter方法或者会抛出异常
                var value = property.GetValue(exception, null);
                Info($"{property.Name}: {value}");
            }
            catch (Exception ex)
            {
                // 如果在获取属性值时发生异常，则捕获此异常
                var message = property.Name + ": Unable to read property";
                SentrySdk.CaptureException(new Exception(message, ex));
                Info(message);
            }
        }
    }

    private static string FormatTimestampWithMessage(string value = "")
    {
        var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        value = "[" + timestamp + "] " + value;
        return value;
    }
}
