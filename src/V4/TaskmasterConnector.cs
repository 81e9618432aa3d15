/*
 * Hands file operations and control messages to a separate Taskmaster process over a named pipe.
 * SendJob and SendInstruction both build a FileOperationJob and call SendToTaskmaster with a 400
 * ms connect timeout; if that fails they launch Taskmaster.exe from the program folder through
 * StartTaskmaster and retry once with 3000 ms, this time telling the user whether the connection
 * was made. The public entry points catch their own exceptions and report failure as false rather
 * than throwing. AttemptCloseConnector sends a close instruction only when a Taskmaster process is
 * found running.
 */
using Serilog;
using TaskmasterLib;
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Microsoft.ApplicationInsights;
using System.Collections.Specialized;
using Path = System.IO.Path;

namespace Melratra.V4
{
    class TaskmasterConnector
    {
        /// <summary>
        /// Translates the program's FileOperations value into the library's enum; any value other
        /// than Copy, Move, Recycle or DeletePerm is reported and rejected with false before
        /// anything is sent.
        /// </summary>
        internal static async Task<bool> SendJob(StringCollection filesList, string destination, FileOperations operation)
        {
            try
            {
                TaskmasterLib.FileOperations thisoperation = TaskmasterLib.FileOperations.Copy;
                switch (operation)
                {
                    case FileOperations.Copy:
                        thisoperation = TaskmasterLib.FileOperations.Copy;
                        break;
                    case FileOperations.Move:
                        thisoperation = TaskmasterLib.FileOperations.Move;
                        break;
                    case FileOperations.Recycle:
                        thisoperation = TaskmasterLib.FileOperations.Recycle;
                        break;
                    case FileOperations.DeletePerm:
                        thisoperation = TaskmasterLib.FileOperations.DeletePerm;
                        break;
                    default:
                        MyEventAggregator.LogError2("Error with operation", "");
                        Telemetry.TrackException(new Exception("operation set was " + operation.ToString()));
                        return false;
                }

                var job = new FileOperationJob
                {
                    Files = filesList,
                    Destination = destination,
                    Operation = thisoperation
                };
                // A quick first try succeeds when the server already listens; a timeout here is
                // the signal to start it.
                bool success = await SendToTaskmaster(job, 400);
                if (!success)
                {
                    try
                    {
                        // StartTaskmaster returns false when Taskmaster.exe is missing, and then
                        // no retry is made.
                        if (!StartTaskmaster()) return false;
                        // Process.Start returns before the new process has opened its pipe, so the
                        // retry allows 3000 ms; notifyNotRunning makes this attempt tell the user
                        // whether it connected.
                        success = await SendToTaskmaster(job, 3000, true);
                    }
                    catch (Exception e)
                    {
                        MyEventAggregator.LogError2("Couldn't start Taskmaster. " + e.Message, "");
                        Telemetry.TrackException(e);
                        Log.Error(e.Message);
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                Telemetry.TrackException(e);
            }
            return false;

        }

        /// <summary>
        /// Carries a text command to Taskmaster in the Destination field of a NoOp job with no
        /// files, using the same connect, start and retry sequence as SendJob.
        /// </summary>
        internal static async Task<bool> SendInstruction(string instruction)
        {
            try
            {
                var job = new FileOperationJob
                {
                    Files = null,
                    Destination = instruction,
                    Operation = TaskmasterLib.FileOperations.NoOp
                };
                bool success = await SendToTaskmaster(job, 400);
                if (!success)
                {
                    try
                    {
                        if (!StartTaskmaster()) return false;
                        success = await SendToTaskmaster(job, 3000, true);
                    }
                    catch (Exception e)
                    {
                        MyEventAggregator.LogError2("Couldn't start Taskmaster. " + e.Message, "");
                        Telemetry.TrackException(e);
                        Log.Error(e.Message);
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                Telemetry.TrackException(e);
            }
            return false;
        }

        /// <summary>
        /// Combines machine and user names with a fixed suffix, so each user on a machine gets a
        /// separate pipe; Taskmaster has to listen on this same name.
        /// </summary>
        static readonly string pipeName = $"{Environment.MachineName}-{Environment.UserName}-{"Melratra-TaskMaster"}";

        /// <summary>
        /// Returns true only after the job is serialized into the connected pipe; a connect timeout
        /// or access denial yields false, and other exceptions propagate to the caller's catch. The
        /// using block disposes the client stream on every path.
        /// </summary>
        static async Task<bool> SendToTaskmaster(FileOperationJob job, int delay, bool notifyNotRunning = false)
        {
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out, PipeOptions.Asynchronous))
            {
                try
                {
                    // ConnectAsync throws TimeoutException when no server accepts within delay
                    // milliseconds.
                    await client.ConnectAsync(delay);
                    BinaryFormatter serializer = new BinaryFormatter();
                    serializer.Serialize(client, job);
                    Log.Information("File operation instruction sent.");
                    if (notifyNotRunning) MyEventAggregator.LogMessage2("Taskmaster started", "");
                    return true;
                }
                catch (TimeoutException)
                {
                    if (notifyNotRunning) MyEventAggregator.LogError2("Taskmaster is not running", "");

                }
                catch (UnauthorizedAccessException)
                {
                    MyEventAggregator.LogError2("Windows error - access denied opening named pipe", "");
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as the process is launched, without waiting for it to be ready;
        /// with elevated set, the Runas verb requests administrator rights.
        /// </summary>
        static bool StartTaskmaster(bool elevated = false)
        {
            MyEventAggregator.LogMessage2("Starting Taskmaster...", "");
            var taskmasterFullpath = Path.Combine(SettingsManager.ExeFolder(), "Taskmaster.exe");
            if (!cHelperFiles.FileExists(taskmasterFullpath))
            {
                MyEventAggregator.LogError2("Taskmaster.exe is not in program folder", "");
                return false;
            }
            Process p = new Process();
            p.StartInfo.FileName = taskmasterFullpath;
            if (elevated) p.StartInfo.Verb = "Runas";
            p.Start();
            return true;
        }

        internal static async Task AttemptCloseConnector()
        {
            string name = Path.GetFileNameWithoutExtension("Taskmaster");
            Process[] processes = Process.GetProcessesByName(name);

            // The close instruction is sent only when a Taskmaster process exists, so nothing is
            // started just to be closed; the send result is ignored.
            if (processes.Length > 0)
            {
                FileOperationJob job = new FileOperationJob();
                job.Operation = TaskmasterLib.FileOperations.NoOp;
                job.Destination = "TaskmasterClose";
                await SendToTaskmaster(job, 400);
            }
        }
    }

}
