/*
 * A static wrapper around one Application Insights client. The client is built when the type is
 * first used, and that step also decides from settings whether anything is sent. Every Track
 * method and Flush checks _isEnabled and ignores errors from the client. Exceptions are also
 * limited per process, skipped when their first message line repeats the previous one, and flushed
 * at once. CustomTelemetryProcessor is added to the client's processor chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;


namespace Melratra
{
    public static class Telemetry
    {
        /// <summary>
        /// Static field initializers run in textual order, and building this client sets
        /// _isEnabled; an initializer added to _isEnabled below this line would overwrite the value
        /// chosen here.
        /// </summary>
        private static TelemetryClient _telemetry = GetAppInsightsClient();
        internal static bool _isEnabled;
        static bool asdf = true;
        /// <summary>
        /// Holds the first message line of the last exception that passed the repeat check.
        /// </summary>
        static string lastErrorLine = "";
        /// <summary>
        /// Counts exceptions sent in this process; TrackException stops once it reaches 5.
        /// </summary>
        internal static int _exceptionsSent = 0;
        private static TelemetryClient GetAppInsightsClient()
        {
            TelemetryConfiguration configuration = new TelemetryConfiguration();

            configuration.ConnectionString = "InstrumentationKey=<instrumentation-key>;IngestionEndpoint=https://eastus-8.in.applicationinsights.azure.com/";

            configuration.TelemetryChannel.DeveloperMode = Debugger.IsAttached;
            // Sending is off only when the setting is off and IsPro is true; if IsPro is false,
            // telemetry is enabled whatever the setting says. The bare client returned here is
            // never called by the Track methods, but SetUser still writes to its context.
            if (!Properties.Settings.Default.UseApplicationInsights && Properties.Settings.Default.IsPro)
            {
                _isEnabled = false;
                return new TelemetryClient();
            }
            else
            {
                _isEnabled = true;
            }

            var client = new TelemetryClient(configuration);
            client.Context.Component.Version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            client.Context.Session.Id = Guid.NewGuid().ToString();
            // The user id is a hash of the user and machine names joined, not the names
            // themselves.
            client.Context.User.Id = (Environment.UserName + Environment.MachineName).GetHashCode().ToString();
            client.Context.Device.OperatingSystem = Environment.OSVersion.ToString();
            client.Context.Cloud.RoleInstance = "Role instance hidden";

            var builder = configuration.DefaultTelemetrySink.TelemetryProcessorChainBuilder;
            // Use only registers the processor; Build must follow for the chain to include it.
            builder.Use((next) => new CustomTelemetryProcessor(next));
            builder.Build();
            return client;

        }
        public static void SetUser(string user)
        {
            _telemetry.Context.User.AuthenticatedUserId = user;
        }
        public static void TrackEvent(string key, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            if (_isEnabled)
            {
                try
                {
                    _telemetry.TrackEvent(key, properties, metrics);
                }
                catch { }
            }
        }
        public static void TrackMetric(string key, double val)
        {
            if (_isEnabled)
            {
                try
                {
                    _telemetry.TrackMetric(key, val);
                }
                catch { }
            }
        }
        public static void TrackException(Exception ex)
        {
            if (ex == null)
                return;

            if (!_isEnabled)
                return;

            // Once five exceptions have been sent, later ones are dropped for the rest of the
            // process.
            if (_exceptionsSent >= 5)
            {
                return;
            }

            // Only the last first line is kept, so A, B, A sends all three but A, A sends one. An
            // empty message reads as null, which differs from the initial "" and so is sent.
            using (var reader = new StringReader(ex.Message))
            {
                var firstLine = reader.ReadLine();
                if (lastErrorLine == firstLine)
                {
                    //don't send errors that repeat the same error message during the same session
                    return;
                }
                else
                {
                    lastErrorLine = firstLine;
                }
            }
            // The exception is replaced by one whose message is the current stack trace, so the
            // report shows where this method was called from.
            if (ex.Message.Contains("Succeeded"))
            {
                ex = new Exception(Environment.StackTrace);
            }
            var trackDetail = new ExceptionTelemetry(ex);

            try
            {
                _telemetry.TrackException(trackDetail);
                // The counter increases only if both tracking and flushing finish without
                // throwing.
                Flush();
                _exceptionsSent += 1;
                if (ex.Message.Contains("#FF"))
                    cLog.SendThemeFile();
            }
            catch { }
        }
        internal static void Flush()
        {
            if (_isEnabled)
            {
                try
                {
                    _telemetry.Flush();
                }
                catch { }
            }
        }
    }
}
