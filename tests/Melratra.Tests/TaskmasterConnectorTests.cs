/*
 * Plays the Taskmaster helper's end of its named pipe and checks what TaskmasterConnector sends.
 * Each test hands a send call to ReceiveWhile, which listens, lets the connector write, and
 * deserializes the one object that arrives into the TaskmasterLib.FileOperationJob type.
 */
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
    /// The file-operation queue: a job or a command handed to Taskmaster reaches the helper's pipe
    /// as the TaskmasterLib job it deserializes. The test listens where Taskmaster listens and,
    /// like Taskmaster, reads while the connector writes.
    /// </summary>
    public class TaskmasterConnectorTests
    {
        private static async Task<TaskmasterLib.FileOperationJob> ReceiveWhile(Func<Task<bool>> send)
        {
            // The name is built from the machine and user names and has to equal the name the
            // connector opens.
            string pipeName = $"{Environment.MachineName}-{Environment.UserName}-Melratra-TaskMaster";
            using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                // The server exists before send runs, and reading starts in a continuation once a
                // client connects, so the connector can write while nothing here is awaited.
                Task<object> received = server.WaitForConnectionAsync()
                    .ContinueWith(_ => new BinaryFormatter().Deserialize(server));
                Assert.True(await send());
                return (TaskmasterLib.FileOperationJob)await received;
            }
        }

        [Fact]
        public async Task AMoveReachesTheHelperAsATaskmasterJob()
        {
            var files = new StringCollection { @"C:\a\one.txt", @"C:\a\two.txt" };

            var job = await ReceiveWhile(() => TaskmasterConnector.SendJob(files, @"D:\target", FileOperations.Move));

            Assert.Equal(new[] { @"C:\a\one.txt", @"C:\a\two.txt" }, job.Files.Cast<string>());
            Assert.Equal(@"D:\target", job.Destination);
            // The FileOperations.Move passed to SendJob has to arrive as TaskmasterLib's Move
            // value.
            Assert.Equal(TaskmasterLib.FileOperations.Move, job.Operation);
        }

        [Fact]
        public async Task AnInstructionGoesAsANoOpJobWithTheCommandAsDestination()
        {
            var job = await ReceiveWhile(() => TaskmasterConnector.SendInstruction("TaskmasterShow"));

            Assert.Null(job.Files);
            Assert.Equal("TaskmasterShow", job.Destination);
            Assert.Equal(TaskmasterLib.FileOperations.NoOp, job.Operation);
        }
    }
}
