// Stand-in for SIPSorcery's LogFactory and SIPSorcery.Sys string helpers (SIPSorcery is not served on NuGet):
// the members AlbeMex calls.
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace SIPSorcery
{
    public static class LogFactory
    {
        private static ILoggerFactory s_factory = NullLoggerFactory.Instance;

        public static void Set(ILoggerFactory factory) => s_factory = factory;

        public static ILogger<T> CreateLogger<T>() => s_factory.CreateLogger<T>();
    }
}

namespace SIPSorcery.Sys
{
    public static class StringExtensions
    {
        public static bool IsNullOrBlank(this string? value) => string.IsNullOrWhiteSpace(value);
    }
}
