/*
 * Sets the cloud role instance of every telemetry item to a fixed text, then passes the item to
 * the next processor in the chain.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;

namespace Melratra
{
    public class CustomTelemetryProcessor : ITelemetryProcessor
    {
        private readonly ITelemetryProcessor _next;

        public CustomTelemetryProcessor(ITelemetryProcessor next)
        {
            _next = next;
        }

        public void Process(ITelemetry item)
        {
            if (item != null)
                item.Context.Cloud.RoleInstance = "Role Removed";
            _next.Process(item);
        }
    }
}
