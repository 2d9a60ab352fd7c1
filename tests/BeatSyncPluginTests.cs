using CLRLinkKern;
using org.dmxc.lumos.Kernel.Input;
using org.dmxc.lumos.Kernel.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Tests
{
    /// <summary>
    /// Sorts by method name, so the letter prefixes A_ to H_ fix the run order that the shared
    /// state depends on.
    /// </summary>
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name);
        }
    }

    // Drives the plug-in as its host does, with a second LinkKern as its Link peer. The host's stand-in
    // keeps shared state, so the tests share one plug-in and run in the order of their names.
    [TestCaseOrderer("Tests.ByName", "Tests")]
    public class BeatSyncPluginTests
    {
        private static readonly StringWriter Log = new StringWriter();
        private static readonly TextWriter Out = TextWriter.Synchronized(Log);
        private static readonly LinkKern Peer = new LinkKern();
        private static readonly BeatSyncPlugin.BeatSyncPlugin Plugin = new BeatSyncPlugin.BeatSyncPlugin();
        private static readonly SettingsManager Settings = SettingsManager.getInstance();

        static BeatSyncPluginTests()
        {
            Console.SetOut(Out);
            Plugin.initialize();
            Plugin.startup();
            Peer.enable(true);
            Assert.True(Eventually(() => Peer.getNumClient() == 1));
        }

        /// <summary>
        /// Polls every 50 ms for at most 100 tries, about five seconds, then returns one last check
        /// of the condition.
        /// </summary>
        private static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>
        /// Single throws unless exactly one layer named BeatSync is registered, so this lookup
        /// fails after shut-down, which is why G reads it first.
        /// </summary>
        private static AbstractKernelInputLayer Layer
        {
            get { return InputLayerManager.getInstance().Layers.Single(l => l.Name == "BeatSync"); }
        }

        private static AbstractInputChannel Channel(string name) { return Layer.Channels.Single(c => c.Name == name); }

        private static int Setting(string name) { return Settings.getSetting<int>(ESettingsType.USER, name); }

        [Fact]
        public void A_StartUpRegistersTheLayerAndSettings()
        {
            // Beat is registered first, and G relies on that order when it reads Channels[0].
            Assert.Equal(new[] { "Beat", "Relativ Beats per Minute" }, Layer.Channels.Select(c => c.Name));
            Assert.Equal(100, Setting("BeatSyncPlugin.RelBPM"));
            Assert.Equal(120, Setting("BeatSyncPlugin.BPM"));
            Assert.Equal(544.19, Channel("Relativ Beats per Minute").Value, 2);
        }

        // The first tempo change from the session after start-up, and it must not be sent back to it,
        // rounded as the setting holds it.
        [Fact]
        public void B_TempoFromTheSessionReachesSettingAndChannel()
        {
            Peer.setBPM(140.4);
            Assert.True(Eventually(() => Setting("BeatSyncPlugin.BPM") == 140));
            // The channel uses the unrounded session tempo: 544.19 + ln(140.4 / 120) /
            // 0.00465157838246817 ≈ 544.19 + 33.75 = 577.94, whereas 140 would give about 577.33.
            Assert.Equal(577.94, Channel("Relativ Beats per Minute").Value, 2);
            // The pause leaves time for an echo of the rounded 140 to reach the peer before its
            // tempo is checked.
            Thread.Sleep(500);
            Assert.Equal(140.4, Peer.getBPM(), 3);
        }

        [Fact]
        public void C_BPMSettingMovesTheSession()
        {
            Settings.setSetting(ESettingsType.USER, "BeatSyncPlugin.BPM", 90);
            Assert.True(Eventually(() => Math.Round(Peer.getBPM(), 3) == 90));
        }

        [Fact]
        public void D_BeatCountsOncePerBeat()
        {
            // 300 beats per minute is five beats per second, so one second adds about 5; the range
            // 4 to 6 allows for where the second starts and ends against the beats.
            Settings.setSetting(ESettingsType.USER, "BeatSyncPlugin.BPM", 300);
            double start = Channel("Beat").Value;
            Thread.Sleep(1000);
            Assert.InRange(Channel("Beat").Value - start, 4, 6);
        }

        // 200 halves the tempo, which lowers the logarithmic channel by ln 2 / 0.00465157838246817.
        [Fact]
        public void E_RelBPMScalesTheTempoChannel()
        {
            double before = Channel("Relativ Beats per Minute").Value;
            Settings.setSetting(ESettingsType.USER, "BeatSyncPlugin.RelBPM", 200);
            Assert.Equal(before - 149.01, Channel("Relativ Beats per Minute").Value, 2);
            // 5000 must give the same value as 200, so the setting's effect is capped at 200.
            Settings.setSetting(ESettingsType.USER, "BeatSyncPlugin.RelBPM", 5000);
            Assert.Equal(before - 149.01, Channel("Relativ Beats per Minute").Value, 2);
        }

        [Fact]
        public void F_PeerJoiningIsLogged()
        {
            // Searches the captured console output, for up to about five seconds, for the line
            // logged when one peer is counted.
            Assert.True(Eventually(() => { lock (Out) { return Log.ToString().Contains("There are 1 Link Clients connected"); } }));
        }

        [Fact]
        public void G_ShutDownDeregistersTheLayerAndStopsTheBeat()
        {
            AbstractKernelInputLayer layer = Layer;
            Plugin.shutdown();
            Assert.DoesNotContain(layer, InputLayerManager.getInstance().Layers);
            // Channels[0] is Beat, and its count must not move during a second after shut-down.
            double beats = layer.Channels[0].Value;
            Thread.Sleep(1000);
            Assert.Equal(beats, layer.Channels[0].Value);
        }

        // Alone at a restart, the plug-in must keep the session's fractional tempo for the next peer.
        [Fact]
        public void H_RestartKeepsAFractionalSessionTempo()
        {
            Plugin.startup();
            Peer.setBPM(133.3);
            Assert.True(Eventually(() => Setting("BeatSyncPlugin.BPM") == 133));
            Plugin.shutdown();
            // The peer leaves before the next start-up, so for a second the plug-in runs alone
            // with the whole number 133 in its setting, and then the peer rejoins.
            Peer.enable(false);
            Plugin.startup();
            Thread.Sleep(1000);
            Peer.enable(true);
            Assert.True(Eventually(() => Peer.getNumClient() == 1));
            Thread.Sleep(500);
            // At two decimals, 133.3 and 133 differ, so the peer's tempo must not have been
            // replaced by the setting's whole number.
            Assert.Equal(133.3, Peer.getBPM(), 2);
        }
    }
}
