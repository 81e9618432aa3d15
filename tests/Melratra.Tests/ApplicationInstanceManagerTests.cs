using System;
using System.Threading;
using SingleInstanceApplication3;
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// A second start hands its arguments to the first instance and ends, as App's startup uses
    /// it. Both "starts" run in this process under a name of their own.
    /// </summary>
    public class ApplicationInstanceManagerTests
    {
        [Fact]
        public void ASecondStartHandsItsArgumentsToTheFirst()
        {
            string name = "MelratraTest-" + Guid.NewGuid().ToString("N");
            string[] received = null;
            using (var arrived = new ManualResetEventSlim())
            {
                Assert.True(ApplicationInstanceManager.CreateSingleInstance(name, new string[0], args =>
                {
                    received = args;
                    arrived.Set();
                }));

                bool carriesOn = ApplicationInstanceManager.CreateSingleInstance(name, new[] { @"C:\My Folder", "-newtab" }, null);

                Assert.False(carriesOn);
                Assert.True(arrived.Wait(5000));
                Assert.Equal(new[] { @"C:\My Folder", "-newtab" }, received);
            }
        }
    }
}
