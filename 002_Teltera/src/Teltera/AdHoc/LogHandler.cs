/*
 * Wraps a log4net logger so that every logging call and level check is skipped whenever logging is
 * disabled. Each constructor looks up a named repository, creating it if needed, configures it
 * from either a config file or an XML element, and then fetches the named logger from it. The
 * logger and repository are held as plain objects and cast to ILog on each use. Every public
 * member goes through LoggerAvailable first, so none of them can fail on a null logger.
 */
using System;
using System.IO;
using System.Xml;

namespace Teltera.AdHoc
{
   internal class LogHandler
   {
      /// <summary>
      /// Stays null when logging was disabled at construction time; every member casts it to ILog
      /// only after LoggerAvailable confirms it is non-null.
      /// </summary>
      private object LoggerObject;
      /// <summary>
      /// Set together with LoggerObject; nothing else in this class reads it after construction.
      /// </summary>
      private object Repository;

      /// <summary>
      /// Read on every call and not cached, so logging can be turned on or off while running.
      /// However, if the handler was built while logging was disabled, LoggerObject stays null and calls do nothing.
      /// </summary>
      private bool LoggerAvailable
      {
         get { return !AdHocContext.DisableLogging && LoggerObject != null; }
      }

      /// <summary>
      /// The repository passed in is configured and used to look up the logger; it is created
      /// only if it does not exist yet.
      /// </summary>
      public LogHandler(string repository, string name, FileInfo configFile)
      {
         // Returning here leaves both the repository and the logger unset, so no log4net
         // configuration happens at all.
         if (AdHocContext.DisableLogging)
            return;
         // The repository must exist before Configure and GetLogger can use it by name. An
         // existing repository is reused, so a second handler with the same repository name
         // reconfigures the one the first handler logs through.
         Repository = GetOrCreateRepository(repository);
         log4net.Config.XmlConfigurator.Configure((log4net.Repository.ILoggerRepository)Repository, configFile);
         LoggerObject = log4net.LogManager.GetLogger(repository, name);
      }

      /// <summary>
      /// Follows the same steps as the file-based constructor, but reads the configuration from an
      /// in-memory XML element.
      /// </summary>
      public LogHandler(string repository, string name, XmlElement element)
      {
         if (AdHocContext.DisableLogging)
            return;
         Repository = GetOrCreateRepository(repository);
         log4net.Config.XmlConfigurator.Configure((log4net.Repository.ILoggerRepository)Repository, element);
         LoggerObject = log4net.LogManager.GetLogger(repository, name);
      }

      /// <summary>
      /// Scans all repositories for an exact, case-sensitive name match and creates a new
      /// repository only when none matches, so "Reports" and "reports" are treated as two separate
      /// repositories.
      /// </summary>
      private static log4net.Repository.ILoggerRepository GetOrCreateRepository(string repository)
      {
         foreach (log4net.Repository.ILoggerRepository existing in log4net.LogManager.GetAllRepositories())
            if (existing.Name == repository)
               return existing;
         return log4net.LogManager.CreateRepository(repository);
      }

      /// <summary>
      /// Returns false while logging is unavailable, and otherwise returns the logger's own level
      /// check. Callers can use it to avoid building costly messages that would be dropped.
      /// </summary>
      public bool IsDebugEnabled
      {
         get { return LoggerAvailable && ((log4net.ILog)LoggerObject).IsDebugEnabled; }
      }

      public bool IsErrorEnabled
      {
         get { return LoggerAvailable && ((log4net.ILog)LoggerObject).IsErrorEnabled; }
      }

      public bool IsFatalEnabled
      {
         get { return LoggerAvailable && ((log4net.ILog)LoggerObject).IsFatalEnabled; }
      }

      public bool IsInfoEnabled
      {
         get { return LoggerAvailable && ((log4net.ILog)LoggerObject).IsInfoEnabled; }
      }

      public bool IsWarnEnabled
      {
         get { return LoggerAvailable && ((log4net.ILog)LoggerObject).IsWarnEnabled; }
      }

      /// <summary>
      /// Forwards the message and the exception together; when logging is unavailable, the call
      /// does nothing and throws nothing.
      /// </summary>
      public void Debug(object message, Exception exception)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).Debug(message, exception);
      }

      public void Debug(object message)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).Debug(message);
      }

      /// <summary>
      /// Formats the message with the given provider, so culture-sensitive values such as numbers
      /// and dates follow that provider rather than the current culture.
      /// </summary>
      public void DebugFormat(IFormatProvider provider, string format, params object[] args)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).DebugFormat(provider, format, args);
      }

      /// <summary>
      /// The fixed-arity overloads forward to the matching ILog overloads, which avoids allocating
      /// a params array for one to three arguments.
      /// </summary>
      public void DebugFormat(string format, object arg0, object arg1, object arg2)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).DebugFormat(format, arg0, arg1, arg2);
      }

      public void DebugFormat(string format, object arg0, object arg1)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).DebugFormat(format, arg0, arg1);
      }

      public void DebugFormat(string format, object arg0)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).DebugFormat(format, arg0);
      }

      public void DebugFormat(string format, params object[] args)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).DebugFormat(format, args);
      }

      /// <summary>
      /// Error output follows the same guard as Debug. When logging was disabled at construction,
      /// errors are lost silently, even ones that come from failed report exports.
      /// </summary>
      public void Error(object message, Exception exception)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).Error(message, exception);
      }

      public void Error(object message)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).Error(message);
      }

      public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).ErrorFormat(provider, format, args);
      }

      public void ErrorFormat(string format, object arg0, object arg1, object arg2)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).ErrorFormat(format, arg0, arg1, arg2);
      }

      public void ErrorFormat(string format, object arg0, object arg1)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).ErrorFormat(format, arg0, arg1);
      }

      public void ErrorFormat(string format, object arg0)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).ErrorFormat(format, arg0);
      }

      public void ErrorFormat(string format, params object[] args)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).ErrorFormat(format, args);
      }

      /// <summary>
      /// Fatal messages are dropped under the same conditions as every other level; this level gets
      /// no special handling.
      /// </summary>
      public void Fatal(object message, Exception exception)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).Fatal(message, exception);
      }

      public void Fatal(object message)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).Fatal(message);
      }

      public void FatalFormat(IFormatProvider provider, string format, params object[] args)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).FatalFormat(provider, format, args);
      }

      public void FatalFormat(string format, object arg0, object arg1, object arg2)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).FatalFormat(format, arg0, arg1, arg2);
      }

      public void FatalFormat(string format, object arg0, object arg1)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).FatalFormat(format, arg0, arg1);
      }

      public void FatalFormat(string format, object arg0)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).FatalFormat(format, arg0);
      }

      public void FatalFormat(string format, params object[] args)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).FatalFormat(format, args);
      }

      /// <summary>
      /// Info, like each level here, first checks LoggerAvailable and then relies on log4net's own
      /// threshold filtering.
      /// </summary>
      public void Info(object message, Exception exception)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).Info(message, exception);
      }

      public void Info(object message)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).Info(message);
      }

      public void InfoFormat(IFormatProvider provider, string format, params object[] args)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).InfoFormat(provider, format, args);
      }

      public void InfoFormat(string format, object arg0, object arg1, object arg2)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).InfoFormat(format, arg0, arg1, arg2);
      }

      public void InfoFormat(string format, object arg0, object arg1)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).InfoFormat(format, arg0, arg1);
      }

      public void InfoFormat(string format, object arg0)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).InfoFormat(format, arg0);
      }

      public void InfoFormat(string format, params object[] args)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).InfoFormat(format, args);
      }

      /// <summary>
      /// Warn forwards the message and exception unchanged; whether the entry is written still
      /// depends on the configured level.
      /// </summary>
      public void Warn(object message, Exception exception)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).Warn(message, exception);
      }

      public void Warn(object message)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).Warn(message);
      }

      public void WarnFormat(IFormatProvider provider, string format, params object[] args)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).WarnFormat(provider, format, args);
      }

      public void WarnFormat(string format, object arg0, object arg1, object arg2)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).WarnFormat(format, arg0, arg1, arg2);
      }

      public void WarnFormat(string format, object arg0, object arg1)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).WarnFormat(format, arg0, arg1);
      }

      public void WarnFormat(string format, object arg0)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).WarnFormat(format, arg0);
      }

      /// <summary>
      /// The params overload receives whatever array the caller builds. A format with more
      /// placeholders than arguments is handled by log4net, not by this wrapper.
      /// </summary>
      public void WarnFormat(string format, params object[] args)
      {
         if (LoggerAvailable)
            ((log4net.ILog)LoggerObject).WarnFormat(format, args);
      }
   }
}
