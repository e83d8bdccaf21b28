// Stand-in for the product's base library (Telbezo.Palplus.Base.Common): the performance log,
// written to the NLog logger "PerformanceLog".
using System;
using NLog;

namespace Telbezo.Palplus.Base.Common
{
    public static class PerformanceLogger
    {
        private static readonly Logger logger = LogManager.GetLogger("PerformanceLog");

        public static void LogTimeSpan(string source, string action, TimeSpan timeSpan)
        {
            logger.Debug("{0}: {1} took {2} ms", source, action, timeSpan.TotalMilliseconds);
        }
    }
}
