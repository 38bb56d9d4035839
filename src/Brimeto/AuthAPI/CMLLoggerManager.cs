using System.Diagnostics;
using System.Linq;
using NLog;

namespace Brimeto.AuthAPI
{
    public static class CMLLoggerManager
    {
        /// <summary>
        /// The logger named after the class that asks for it: the first caller on the stack
        /// outside this class and the framework, so a call through Lazy still finds its owner.
        /// </summary>
        public static Logger ClassLogger()
        {
            var owner = new StackTrace().GetFrames()
                .Select(f => f.GetMethod()?.DeclaringType)
                .FirstOrDefault(t => t != null && t != typeof(CMLLoggerManager) && t.Assembly != typeof(object).Assembly);
            return LogManager.GetLogger(owner?.FullName ?? nameof(CMLLoggerManager));
        }
    }
}
