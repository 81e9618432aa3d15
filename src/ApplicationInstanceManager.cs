using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SingleInstanceApplication3
{
    /// <summary>
    /// Keeps one running instance of the program per user and session. The first start holds a
    /// named mutex and listens on a named pipe; a later start finds the mutex taken, writes its
    /// arguments to the pipe and ends. That is how jump list entries, a folder opened from
    /// outside and the shell's "open with" reach the running program.
    /// </summary>
    public static class ApplicationInstanceManager
    {
        /// <summary>
        /// False once this start found the mutex taken (or could not open it) because another
        /// instance runs.
        /// </summary>
        public static bool IsFirstInstance { get; private set; } = true;

        /// <summary>
        /// One line per thing that went wrong or made this start a second one: the taken mutex, a
        /// failed hand-over, a broken pipe. WindowManager reports it when a second instance gets
        /// as far as opening it.
        /// </summary>
        public static StringBuilder _errorLog = new StringBuilder();

        /// <summary>
        /// Held for the life of the first instance, so the name stays taken until it ends.
        /// </summary>
        private static Mutex _mutex;

        private const int ConnectTimeoutMs = 3000;
        private const int ASFW_ANY = -1;

        [DllImport("user32.dll")]
        private static extern bool AllowSetForegroundWindow(int dwProcessId);

        /// <summary>
        /// Takes the instance name for this user and session. The first instance starts listening
        /// and gets each later start's arguments through argumentsReceived, on the listener's
        /// thread. A later start hands args over and gets false: it should end. If the hand-over
        /// fails, it gets true and carries on as an instance of its own.
        /// </summary>
        public static bool CreateSingleInstance(string name, string[] args, Action<string[]> argumentsReceived)
        {
            // Local\ keeps the mutex in this session; the pipe namespace is machine-wide, so the
            // session and the user go into the name.
            string id = name + "-" + Process.GetCurrentProcess().SessionId + "-" + Environment.UserDomainName + "-" + Environment.UserName;
            string mutexName = @"Local\" + id;

            bool createdNew = false;
            try
            {
                var mutex = new Mutex(true, mutexName, out createdNew);
                if (createdNew)
                {
                    _mutex = mutex;
                }
                else
                {
                    mutex.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Typically access denied: an instance with other rights (elevated) holds the name.
                Log("Mutex " + mutexName + ": " + ex.Message);
            }

            if (createdNew)
            {
                IsFirstInstance = true;
                var listener = new Thread(() => Listen(id, argumentsReceived));
                listener.IsBackground = true;
                listener.Name = "ApplicationInstanceManager";
                listener.Start();
                return true;
            }

            IsFirstInstance = false;
            Log("Another instance holds " + mutexName);

            return !SendArguments(id, args);
        }

        /// <summary>
        /// Writes args to the running instance's pipe. False if it cannot be reached in time.
        /// </summary>
        private static bool SendArguments(string pipeName, string[] args)
        {
            try
            {
                // Lets the running instance bring its window to the front, as this start is the
                // one the user just made.
                AllowSetForegroundWindow(ASFW_ANY);
            }
            catch (Exception)
            {
            }

            try
            {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(ConnectTimeoutMs);
                    var writer = new BinaryWriter(client, Encoding.UTF8);
                    writer.Write(args.Length);
                    foreach (var arg in args)
                    {
                        writer.Write(arg);
                    }
                    writer.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log("Handing the arguments over failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Serves one start at a time, for the life of the process.
        /// </summary>
        private static void Listen(string pipeName, Action<string[]> argumentsReceived)
        {
            while (true)
            {
                NamedPipeServerStream server;
                try
                {
                    server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1);
                }
                catch (Exception ex)
                {
                    // The name is taken by another process: later starts cannot reach this one.
                    Log("Listening on " + pipeName + " failed: " + ex.Message);
                    return;
                }

                string[] args = null;
                using (server)
                {
                    try
                    {
                        server.WaitForConnection();
                        var reader = new BinaryReader(server, Encoding.UTF8);
                        int count = reader.ReadInt32();
                        args = new string[count];
                        for (int i = 0; i < count; i++)
                        {
                            args[i] = reader.ReadString();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("Reading a later start's arguments failed: " + ex.Message);
                        args = null;
                    }
                }

                if (args != null)
                {
                    try
                    {
                        argumentsReceived?.Invoke(args);
                    }
                    catch (Exception ex)
                    {
                        Log("Passing on a later start's arguments failed: " + ex.Message);
                    }
                }
            }
        }

        private static void Log(string line)
        {
            lock (_errorLog)
            {
                _errorLog.AppendLine(line);
            }
        }
    }
}
