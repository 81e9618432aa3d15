/*
 * A Serilog sink that, for each error-level event carrying an exception whose message contains
 * "(404)", sends one more telemetry exception. Other levels, and errors without an exception, pass
 * through without any effect.
 */
using Vanara.PInvoke;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using Application = System.Windows.Application;
using DataFormats = System.Windows.DataFormats;

namespace Melratra
{
    /// <summary>
    /// There is a custom sink that tracks our 404 exceptions seperately
    /// </summary>
    public class CustomLogSink : ILogEventSink
    {

        public void Emit(LogEvent logEvent)
        {
            if (logEvent.Level == LogEventLevel.Error)
            {
                if (logEvent.Exception != null)
                {

                    // Adds additional telemetry
                    if (logEvent.Exception.Message.Contains("(404)"))
                    {
                        // The reported exception wraps the stack trace at the point of logging,
                        // taken from inside Emit, rather than the stack of the logged exception.
                        Telemetry.TrackException(new Exception(Environment.StackTrace.ToString()));
                    }
                }
            }

        }
    }
}
