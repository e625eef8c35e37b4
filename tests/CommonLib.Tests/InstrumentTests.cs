/*
 * Tests the factory that builds an instrument driver by name, and how each driver behaves when its
 * port cannot be used. LogStorage.Logs is shared with other tests, so errors are counted before
 * and after a call.
 */
using System.Collections.Generic;
using System.Linq;
using CommonLib.Inst;
using CommonLib.LOG;
using Xunit;

namespace CommonLib.Tests
{
    public class InstrumentTests
    {
        [Fact]
        public void CreateDeviceBuildsEachDriverByName()
        {
            Assert.IsType<CA410>(CAnalyseDevice.CreateDevice("CA410", 3));
            Assert.IsType<CA2000A>(CAnalyseDevice.CreateDevice("CA2000A", 4));
            // The port number becomes a port name: 5 gives Com5.
            var hyperion = CAnalyseDevice.CreateDevice("Hyperion", 5);
            Assert.IsType<Hyperion>(hyperion);
            Assert.Equal("Com5", hyperion.port);

            int errors = LogStorage.Logs.Count(LogLevel.Error);
            // An unknown name gives null and logs exactly one error.
            Assert.Null(CAnalyseDevice.CreateDevice("CA9999", 1));
            Assert.Equal(errors + 1, LogStorage.Logs.Count(LogLevel.Error));
        }

        [Theory]
        [InlineData("CA410")]
        [InlineData("CA2000A")]
        [InlineData("Hyperion")]
        public void WithoutAPortConnectFailsAndReportsIt(string name)
        {
            // With port 250 InitConnect must fail; the driver must end in Error and report a level
            // 0 message.
            var device = CAnalyseDevice.CreateDevice(name, 250);
            var states = new List<CAnalyseDevice.AppState>();
            var levels = new List<int>();
            device.OnEventStageChange += (s, e) => states.Add(e.connectState);
            device.OnAddMsgEvent += (msg, level) => levels.Add(level);

            Assert.False(device.InitConnect());
            Assert.False(device.Connected);
            Assert.Equal(CAnalyseDevice.AppState.Error, states.Last());
            Assert.Contains(0, levels);

            double[] lxy = new double[3];
            // Reading fails while disconnected, and Stop still ends in Stoped.
            Assert.False(device.ReadLxy(ref lxy));
            device.Stop();
            Assert.Equal(CAnalyseDevice.AppState.Stoped, states.Last());
        }

        [Fact]
        public void SettingsMadeWhileDisconnectedAreKept()
        {
            var hyperion = new Hyperion(7);
            var changed = new List<string>();
            hyperion.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            hyperion.sbw = Hyperion.SBW.user5;
            Assert.Equal(Hyperion.SBW.user5, hyperion.sbw);
            // With no connection setSBW leaves sbw at user5, and only Instmode raises
            // PropertyChanged.
            hyperion.setSBW(1);
            Assert.Equal(Hyperion.SBW.user5, hyperion.sbw);
            hyperion.Instmode = CAnalyseDevice.InstMode.Mode_Waveform;
            Assert.Equal(CAnalyseDevice.InstMode.Mode_Waveform, hyperion.Instmode);
            Assert.Equal(new[] { "Instmode" }, changed);

            var ca410 = new CA410(8);
            ca410.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // CA410 raises PropertyChanged for IsFast410.
            ca410.IsFast410 = true;
            Assert.True(ca410.IsFast410);
            Assert.Equal("IsFast410", changed.Last());
        }
    }
}
