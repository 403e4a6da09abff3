/*
 * Keeps an in-memory text log in a static shared instance, which Instance creates on first call.
 */
using System;

namespace Craigslist
{
    public class Logger
    {
        private static Logger _logger;
        public string _log;
        public DateTime _creationTime;

        /// <summary>
        /// An object made with new only makes sure the shared instance exists. Its own _log stays
        /// null, so AddLine on it does nothing and GetLog returns the shared log with a prefix.
        /// </summary>
        public Logger()
        {
            if (_logger == null)
            {
                Instance();
            }
        }
        private Logger(int i)
        {
            _creationTime = DateTime.Now;

            // The header stores the creation time in ticks, and later lines are appended after it.
            _log = "Log Creationg Time = " + _creationTime.Ticks;
        }

        public static Logger Instance()
        {
            if (_logger == null)
            {
                _logger = new Logger(0);
            }
            return _logger;
        }

        public string GetLog()
        {
            if (_logger == null)
            {
                return "Empty log - not init (must be an error)";
            }
            if (_log == null)
            {
                return "this is the _logger.instance(). Get log" + _logger._log;
            }
            return _log;
        }

        public void AddLine(string line)
        {
            if (_log != null)
            {
                _log += "\n" + line;
            }
        }
    }
}
