using System.Collections;
using System.Configuration.Install;
using Ixviro.Cooltweak.Install;
using Xunit;

namespace Install.Tests
{
    public class CustomInstallActionTests
    {
        /// <summary>
        /// Setup runs the action with its CustomActionData /ApplicationData="[ApplicationData]\" as
        /// a context parameter (set here directly: Mono's InstallContext does not parse
        /// "/name=value"); the path reaches the saved state without the trailing separator.
        /// </summary>
        [Theory]
        [InlineData(@"C:\Users\u\AppData\Local\", @"C:\Users\u\AppData\Local")]
        [InlineData(null, null)]
        public void Install_KeepsSetupsApplicationDataInTheSavedState(string parameter, string saved)
        {
            var action = new CustomInstallAction { Context = new InstallContext(null, new string[0]) };
            action.Context.Parameters["ApplicationData"] = parameter;
            var state = new Hashtable();

            action.Install(state);

            Assert.True(state.ContainsKey("ApplicationData"));
            Assert.Equal(saved, state["ApplicationData"]);
        }
    }
}
