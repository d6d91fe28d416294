using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;
using Xunit;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// The engine program runs the engine on its UI thread; the progress window's Abort click
    /// comes through that thread's dispatcher while the files are processed.
    /// </summary>
    public class EngineProgressTests : EngineJobBase
    {
        [Fact]
        public void AnAbortClickedWhileAFileIsProcessedEndsTheRunAndThatFileAsAborted()
        {
            var action = LoadJob(new EngineActionSettings { Command = new CommandInfo() }, Script("sleep 1"), Source("a.txt"));
            var user = new UserSettings();
            user.Preferences.WorkingDirectory = work;
            ActionResult result = null;
            CommandResult fileResult = null;

            var thread = new Thread(() =>
            {
                using (var engine = new WatchedEngine(user, action))
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(engine.AbortProcessing));
                    result = engine.ProcessActionAsync();
                    // The script still runs when the run ends; its file ends at its next step. The
                    // list counts the entry a moment before it holds it.
                    SpinWait.SpinUntil(() => engine.FileResults.Count == 1 && engine.FileResults[0] != null, 10000);
                    fileResult = engine.FileResults[0];
                }
            });
            thread.Start();
            thread.Join();

            Assert.Equal(ExecutionStates.Aborted, result.ExecutionState);
            Assert.Equal(ExecutionStates.Aborted, fileResult.ExecutionState);
        }

        /// <summary>
        /// The engine with the program's operator factory, and its files' results.
        /// </summary>
        private class WatchedEngine : Engine.Engine
        {
            public WatchedEngine(UserSettings user, EngineActionSettings action)
                : base(new ApplicationSettings(), user, action, new OperatorFactoryWithoutUI())
            {
            }

            public IList<CommandResult> FileResults
            {
                get { return asyncCommandResults; }
            }
        }
    }
}
