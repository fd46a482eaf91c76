/*
 * Writes levelled, timestamped lines to one log file shared by all callers. The public LogDebug,
 * LogInfo, LogWarning and LogError methods fill in the caller's file and line when no context is
 * given. The object-context overload of Log turns that context into a label. The string overload
 * filters by Verbosity, redacts, formats and appends under a lock. The static constructor deletes
 * the default file before anything is logged, and SetLogFilePath can redirect later writes.
 */
using Dravinor.Base;
using Dravinor.IO;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Dravinor
{
    public class Logger
    {

        private enum LogLevel
        {
            None = 0,
            Error,
            Warning,
            Info,
            Debug
        }
        private const int MAX_ID_LENGTH = 8;
        /// <summary>
        /// A message that contains any of these words, in any case, is not written as it is.
        /// </summary>
        private static readonly string[] BLACK_LISTED_KEYWORDS = new string[] { "password", "access_token" };
        private static readonly char[] CHARS_TO_TRIM_FROM_ID = new char[] { ' ', '-', '_' };
        /// <summary>
        /// Guards file deletion, appends and the switch of logFile, so threads don't interleave
        /// lines or write while the path changes.
        /// </summary>
        private static readonly object THREAD_LOCKER = new object();
        public static string logFile = Path.Combine(AppResource.DataDir, "dravinor.log");

        private static LogLevel Verbosity { get; set; } = LogLevel.Warning;

        static Logger()
        {
            //reset 
            lock (THREAD_LOCKER) {
                // Runs once before Logger is first used, so each run starts with no leftover
                // default log file.
                if (File.Exists(logFile)) {
                    File.Delete(logFile);
                }
            }

            //set up the file info.
            LogDebug("Persistent data directory :  " + AppResource.DataDir);
            LogDebug("Initial log file          :  " + logFile);
        }

        public static void SetLogFilePath(string logFilePath, bool createNew = true)
        {
            logFilePath = Path.GetFullPath(logFilePath);
            lock (THREAD_LOCKER) {
                if (Directory.Exists(logFilePath)) {
                    // A path that names an existing directory is dropped, and logFile keeps its
                    // previous value.
                    logFilePath = null;
                }
                if (logFilePath != null) {
                    // With createNew, an existing file is removed so the log starts empty; without
                    // it, new lines are added after the old content.
                    if (File.Exists(logFilePath) && createNew) {
                        File.Delete(logFilePath);
                    }
                    var dir = Directory.GetParent(logFilePath);
                    // The parent folder is created when missing, so the first append has somewhere
                    // to go.
                    if (!Directory.Exists(dir)) {
                        Directory.Create(dir);
                    }
                    logFile = logFilePath;
                }
            }
        }

        private static string GetTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private static void Redact(ref string message)
        {
            foreach (var kw in BLACK_LISTED_KEYWORDS) {
                if (message.IndexOf(kw, StringComparison.OrdinalIgnoreCase) >= 0) {
                    // The whole message is replaced, not just the keyword: "Sent password=x"
                    // becomes "...". The first match is enough, hence the break.
                    message = "...";
                    break;
                }
            }
        }

        private static void Log(object loggedObj, in LogLevel logLevel, string callerName = null, string stackTrace = null)
        {
            // Levels compare by number: at the default Warning (2), Error (1) and Warning pass,
            // while Info (3) and Debug (4) are dropped.
            if (logLevel > Verbosity) {
                return;
            }
            //get the logged message from a string or error object.
            string msg = loggedObj != null ? loggedObj.ToString() :
                /* ELSE */                                      "[NULL]";
            Redact(ref msg);

            //get the log type.
            var logTypeStr = "";
            switch (logLevel) {
                case LogLevel.Debug:
                    logTypeStr = "DEBU | ";
                    break;
                case LogLevel.Info:
                    logTypeStr = "INFO | ";
                    break;
                case LogLevel.Warning:
                    logTypeStr = "WARN | ";
                    break;
                case LogLevel.Error:
                    logTypeStr = "ERRO | ";
                    break;
            }
            if (callerName != null) {
                logTypeStr = logTypeStr + callerName + " • ";
            }

			logTypeStr += msg;
            // A finished line reads like "yyyy-MM-dd HH:mm:ss | WARN | Foo | line  42 • message".
            logTypeStr = GetTime() + " | " + logTypeStr;

			AppendToFile(logTypeStr + '\n');

            // The stack trace is appended as a separate entry after the message line.
            if (!string.IsNullOrEmpty(stackTrace)) {
                //log a stack trace.
                AppendToFile(stackTrace + '\n');
            }
        }

        private static void AppendToFile(string message)
        {
            lock (THREAD_LOCKER) {
                if (!string.IsNullOrEmpty(logFile)) {
                    // Nothing is written while logFile is null or empty. The added newline follows
                    // the one Log already put on, so each entry ends with a blank line.
                    File.AppendAllText(logFile, message + '\n');
                }
            }
        }

        /// <summary>
        /// Turns any context into the caller label the string overload expects.
        /// </summary>
        private static void Log(object loggedObj, in LogLevel logLevel, object context, string stackTrace = null)
        {
            if (logLevel > Verbosity) return;
            if (context == null) {
                // A null literal resolves to the string overload, so this call doesn't loop back
                // here.
                Log(loggedObj, logLevel, null, stackTrace);
                return;
            }

            if (context is string _s) {
                Log(loggedObj, logLevel, _s, stackTrace);
                return;
            }
            if (context is Type _t) {
                Log(loggedObj, logLevel, _t.Name, stackTrace);
                return;
            }

            string contextName = context.GetType().Name;
            if (context is IHasId _hasId) {
                string id = _hasId.Id;
                // Ids are cut to 8 characters and trailing separators removed: "abc-def_ghij"
                // becomes "abc-def_", then "abc-def".
                id = id.Length <= MAX_ID_LENGTH ? id : id.Substring(0, MAX_ID_LENGTH);
                id = id.TrimEnd(CHARS_TO_TRIM_FROM_ID);
                contextName = contextName + " | " + id;
            }
            if (context is IHasName _hasName) {
                // When the context has both an id and a name, the label reads like "Asset |
                // abc-def | Chair".
                contextName = contextName + " | " + _hasName.Name;
            }
            Log(loggedObj, logLevel, contextName, stackTrace);
        }

        /// <summary>
        /// Gets the caller's location, from its file path and line number with the nicer format, for example :
        /// <example>
        ///     <para>"DesktopApi | line 362"</para>
        ///     <para>"MemoryFile | line 42"</para>
        ///     <para>"UiManager | line 102"</para>
        /// </example>
        /// </summary>
        /// <param name="callerFile">The file path of the calling file.</param>
        /// <param name="lineNumber">Line number of the caller method where the log occurred.</param>
        private static string GetCallerLocation(string callerFile, int? lineNumber)
        {
            if (callerFile != null) {
                string location = Path.GetFileNameWithoutExtension(callerFile);
                if (lineNumber.HasValue) {
                    // PadLeft(3) right-aligns short line numbers: 7 becomes "  7", while 1200
                    // stays as it is.
                    location = location + " | line " + lineNumber.Value.ToString().PadLeft(3);
                }
                return location;
            }
            return null;
        }


        public static void LogDebug(
            object obj, object context = null,
            [CallerFilePath] string callerFile = null, [CallerLineNumber] int? lineNumber = null)
        {
            // A context passed in explicitly wins over the compiler-filled caller location. That
            // location is a string, so it takes the string branch of the object overload.
            if (context == null) {
                context = GetCallerLocation(callerFile, lineNumber);
            }

            Log(obj, LogLevel.Debug, context);
        }

        public static void LogInfo(
            object obj, object context = null,
            [CallerFilePath] string callerFile = null, [CallerLineNumber] int? lineNumber = null)
        {
            if (context == null) {
                context = GetCallerLocation(callerFile, lineNumber);
            }

            // The level is fixed by which public method is called; the filtering happens inside
            // Log.
            Log(obj, LogLevel.Info, context);
        }

        public static void LogWarning(
            object obj, object context = null,
            [CallerFilePath] string callerFile = null, [CallerLineNumber] int? lineNumber = null)
        {
            if (context == null) {
                context = GetCallerLocation(callerFile, lineNumber);
            }

            Log(obj, LogLevel.Warning, context);
        }

        public static void LogError(
            object obj, object context = null, bool throwException = false,
            [CallerFilePath] string callerFile = null, [CallerLineNumber] int? lineNumber = null)
        {
            if (context == null) {
                context = GetCallerLocation(callerFile, lineNumber);
            }

            // For an exception, only its Message and its own stack trace are logged, and the same
            // exception object is thrown again when throwException is set.
            if (obj is Exception ex) {
                Log(ex.Message, LogLevel.Error, context, ex.StackTrace);
                if (throwException) {
                    throw ex;
                }
            }
            else {
                // Other objects get the current stack trace, split into lines with the first two
                // entries dropped and then joined back with newlines.
                Log(obj, LogLevel.Error, context, String.Join(Environment.NewLine, Environment.StackTrace.Split(Environment.NewLine.ToCharArray()).Skip(2).ToArray()));
                if (throwException) {
                    // The thrown exception carries the object's ToString text.
                    throw new Exception(obj.ToString());
                }
            }
        }

    }

}
