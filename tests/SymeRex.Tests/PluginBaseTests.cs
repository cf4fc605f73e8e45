using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using MPModel.EventsArgs;
using MPModel.Resources;
using MPSDK;
using SymeRex.Business;
using Xunit;

namespace SymeRex.Tests
{
    /// <summary>
    /// The plug-in base's progress and exit rules, and the SD file check of ViewerPlugin, on the
    /// paths that touch no WPF type.
    /// </summary>
    public class PluginBaseTests
    {
        static PluginBaseTests()
        {
            // The host's settings and traces go to a folder of the tests, not the user's own.
            Environment.SetEnvironmentVariable(ProductInfo.HomeVariable, Path.Combine(Path.GetTempPath(), "SymeRex.Tests"));
        }

        /// <summary>
        /// The smallest plug-in: the abstract members do nothing.
        /// </summary>
        private class TestPlugin : CViewerPluginBase
        {
            public bool ExitUiCalled;

            public override void StopMp007Analyzer() { }
            protected override void ChangeToolBarCoupler(ICoupler coupler) { }
            protected override void ChangePlugin() { }
            public override void LoadMp007LogFile(string filepath) { }
            protected override void bgwLoadLog_LoadMpLogFileCompleted(object sender, RunWorkerCompletedEventArgs e) { }
            protected override void ExitUi() { ExitUiCalled = true; }
            public override void ReinitDockPanels() { }
            public override void ActivatePlugin() { }
            protected override void UpdateChartTool() { }
            protected override bool SetCutValue() { return false; }
            protected override int GetMeanDate() { return 0; }
        }

        [Theory]
        [InlineData(-5, 0, ProgressBarEventArgs.EState.Hide)]
        [InlineData(42, 42, ProgressBarEventArgs.EState.Display)]
        [InlineData(250, 100, ProgressBarEventArgs.EState.IsDone)]
        public void ProgressIsClampedToZeroToHundred(int reported, int shown, ProgressBarEventArgs.EState state)
        {
            var plugin = new TestPlugin();
            ProgressBarEventArgs progress = null;
            plugin.ProgressBarStateChange += (s, e) => progress = e;

            plugin.ReportProgress(reported);

            Assert.Equal(shown, progress.NewValue);
            Assert.Equal(state, progress.State);
            Assert.Equal("Loading file...", progress.Text);
        }

        [Fact]
        public void OnExitKeepsTheRecentFilesOfTheSessionForTheNextStart()
        {
            CPersistentContext.ViewerRecentFiles = new StringCollection();
            CPersistentContext.ViewerRecentFiles.AddRange(new[] { "f7", "f6", "f5", "f4", "f3", "f2", "f1" });

            // A new plug-in takes back at most RecentFilesCapacity of them, newest first.
            var plugin = new TestPlugin();
            Assert.Equal(new[] { "f7", "f6", "f5", "f4", "f3" }, plugin.FileSettings.RecentFiles);

            // As a failed load does, then the host closes.
            ((Collection<string>)plugin.FileSettings.RecentFiles).Remove("f5");
            plugin.OnExit();

            Assert.Equal(new[] { "f7", "f6", "f4", "f3" }, CPersistentContext.ViewerRecentFiles.Cast<string>());
            Assert.True(plugin.ExitUiCalled);
        }
    }
}
