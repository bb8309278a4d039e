/*
 * Logs unhandled exceptions to a text file. The constructor hooks the process-wide unobserved-task
 * and unhandled-exception events and keeps the log path, and Dispose unhooks them. Each caught
 * exception goes through HandleExceptions, which splits aggregates, and then through
 * HandleException, which appends one entry per exception.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml;

namespace Brimerel.DRARIVEL.AI.AIServer
{
    public class ApplicationExceptionHandler
    {
        private bool _disposed;
        // Define the path and name of the log file.
        private string _logFilePath;

        /// <summary>
        /// The path must include a file name, because HandleException checks its directory part
        /// before writing.
        /// </summary>
        public ApplicationExceptionHandler(string path)
        {
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            _logFilePath = path;
        }

        public void Dispose()
        {
            // The flag makes repeated calls harmless and makes any later handler call throw.
            if (!_disposed)
            {
                TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;

                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

                _disposed = true;
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            HandleExceptions(ex);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            HandleExceptions(e.Exception);
            e.Handled = true;
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            HandleExceptions(e.Exception);
        }

        private void HandleExceptions(Exception ex)
        {
            if (_disposed) throw new ObjectDisposedException("ApplicationExceptionHandler was disposed.");

            // Only one level is unwrapped. A task fault holding two inner exceptions yields two
            // log entries, but an aggregate nested inside it is logged as a single entry.
            var aggEx = ex as AggregateException;

            if (aggEx != null)
            {
                foreach (var innerEx in aggEx.InnerExceptions) HandleException(innerEx);
            }
            else
            {
                HandleException(ex);
            }
        }

        private void HandleException(Exception ex)
        {
            var line = "---------------";

            StringBuilder strBuild = new StringBuilder();

            strBuild.AppendLine();
            // Takes the current UTC time and writes it in ISO form as local time with its offset.
            strBuild.AppendLine(XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Local));
            strBuild.AppendLine(ex.GetBaseException().Message);
            strBuild.AppendLine(line);
            strBuild.AppendLine(ex.StackTrace);
            strBuild.AppendLine(line);
            strBuild.AppendLine(line);
            strBuild.AppendLine(ex.Source);

            var fileName = _logFilePath;

            // If the log directory does not exist, the entry is dropped without creating the
            // directory or raising an error.
            if (Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                using (var sw = new StreamWriter(fileName, true))
                {
                    sw.Write(strBuild.ToString());
                }
            }
        }
    }
}
