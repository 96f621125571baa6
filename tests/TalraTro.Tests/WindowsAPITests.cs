/*
 * Adds and removes the current user's Run key entry named TalraTro, checking IsAutoStartup after
 * each step.
 */
using Xunit;

namespace TalraTro.Tests
{
    public class WindowsAPITests
    {
        [Fact]
        public void TheStartupItemIsAddedAndRemoved()
        {
            WindowsAPI.AddStartupItem("TalraTro", "TalraTro.exe minimize");
            Assert.True(WindowsAPI.IsAutoStartup());

            WindowsAPI.RemoveStartupItem("TalraTro");
            Assert.False(WindowsAPI.IsAutoStartup());
        }
    }
}
