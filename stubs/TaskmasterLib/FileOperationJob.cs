// Stands in for TaskmasterLib's FileOperationJob and FileOperations: the job that
// TaskmasterConnector serializes with BinaryFormatter into the named pipe of the Taskmaster helper
// program, which queues the file operation.
using System;
using System.Collections.Specialized;

namespace TaskmasterLib
{
    /// <summary>
    /// NoOp carries a control command (for example "TaskmasterClose") in Destination instead of a
    /// file operation.
    /// </summary>
    public enum FileOperations
    {
        Copy,
        Move,
        Recycle,
        DeletePerm,
        NoOp
    }

    /// <summary>
    /// Files go to Destination by Operation. Files is null for a NoOp command.
    /// </summary>
    [Serializable]
    public class FileOperationJob
    {
        public StringCollection Files { get; set; }

        public string Destination { get; set; }

        public FileOperations Operation { get; set; }
    }
}
