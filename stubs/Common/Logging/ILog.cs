// Stand-in for the vendor's Common library: the logger interface.
using System;

namespace Common.Logging.Interfaces
{
    public interface ILog
    {
        void Info(string message);

        void Error(string message);

        void Exception(Exception exception);
    }
}
