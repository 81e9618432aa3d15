using System;
using System.Collections.Specialized;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Melratra.V4;
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// The file-operation queue: a copy or move handed to Taskmaster reaches the helper's pipe as
    /// the TaskmasterLib job it deserializes. The test stands where Taskmaster listens.
    /// </summary>
    public class TaskmasterConnectorTests
    {
        [Fact]
        public async Task AMoveReachesTheHelperAsATaskmasterJob()
        {
            string pipeName = $"{Environment.MachineName}-{Environment.UserName}-Melratra-TaskMaster";
            using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                // Like the helper, the test reads while the connector writes.
                Task<object> received = server.WaitForConnectionAsync()
                    .ContinueWith(_ => new BinaryFormatter().Deserialize(server));
                var files = new StringCollection { @"C:\a\one.txt", @"C:\a\two.txt" };

                bool sent = await TaskmasterConnector.SendJob(files, @"D:\target", FileOperations.Move);
                Assert.True(sent);
                var job = (TaskmasterLib.FileOperationJob)await received;

                Assert.Equal(new[] { @"C:\a\one.txt", @"C:\a\two.txt" }, job.Files.Cast<string>());
                Assert.Equal(@"D:\target", job.Destination);
                Assert.Equal(TaskmasterLib.FileOperations.Move, job.Operation);
            }
        }
    }
}
