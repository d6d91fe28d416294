/*
 * Checks the engine's validation of a job whose command has no operator, using one real temporary
 * file that the finally block deletes even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Xunit;

namespace Ixviro.Cooltweak.UI.Tests
{
    public class LiveEditorMetadataOnlyRunTests
    {
        // The live editor's Start hands the engine a command without any operator when only
        // metadata was edited: the engine's check lets such a job run only on edited files.
        [Fact]
        public void AnActionWithoutOperatorRunsWhenItsFilesCarryEditedMetadata()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "a");
            try
            {
                var file = new EngineFileMetaInfo(new FileMetaInfo(path));
                var files = new List<EngineFileMetaInfo> { file };
                IList<GlobalValidator.CommandValidationMessage> commandMessages;
                IList<GlobalValidator.FileValidationMessage> fileMessages;

                // With no operator and no edited metadata, the state is Error. Adding one metadata
                // override section, even an empty one, is enough to lift that, and then no
                // file-level message is raised.
                Assert.Equal(GlobalValidator.EnginProcessValidationStates.Error,
                             GlobalValidator.GetEngineActionState(new CommandInfo(), files, out commandMessages, out fileMessages));

                file.MetaDataOverrides.Add(new EngineFileMetaInfo.EngineFileMetaSectionInfo());
                Assert.NotEqual(GlobalValidator.EnginProcessValidationStates.Error,
                                GlobalValidator.GetEngineActionState(new CommandInfo(), files, out commandMessages, out fileMessages));
                Assert.Empty(fileMessages);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
