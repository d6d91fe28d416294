using Ixviro.Cooltweak.UI.Data;
using Ixviro.Cooltweak.UI.Features;
using Xunit;

namespace Ixviro.Cooltweak.UI.Tests
{
    public class EngineManagerTests
    {
        // The engine reads its mode from the first argument and the job file from the second, as
        // the editor starts it: Action "<job.xml>".
        [Fact]
        public void EngineCommandLineIsTheModeThenTheQuotedJobFile()
        {
            Assert.Equal("Action \"C:\\Jobs\\my job.xml\"", EngineManager.BuildEngineCommandLine(EngineCommandArgumentNames.Action, @"C:\Jobs\my job.xml"));
            Assert.Equal("Ping", EngineManager.BuildEngineCommandLine(EngineCommandArgumentNames.Ping));
        }
    }
}
