/*
 * Checks GPUMonitor's readings card by card, and the ATI and NVIDIA readers on their own, against
 * fixed card lines. The card lines sit in the file named by the GPU_STUB_CARDS environment
 * variable. Most tests write that file and then build a fresh reader, which NewMonitor does in
 * that order. Read gathers one value per index, so results compare as arrays ordered NVIDIA cards
 * first, then ATI and AMD.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GPU.ATI;
using GPU.NVIDIA;
using GPUStatusReader;
using Xunit;

namespace GPUStatusReader.Tests
{
    /// <summary>
    /// Runs GPUMonitor and the vendor readers over the stand-ins of stubs/, on the card file that
    /// GPU_STUB_CARDS names. The tests share that file, so they stay in this one class and run one
    /// at a time.
    /// </summary>
    public class GPUMonitorTests
    {
        /// <summary>
        /// Each line is one card with pipe-separated fields, vendor then name first. The monitor
        /// counts four of the five: Radeon Display Output is left out, so index 2 is the HD 5870
        /// and index 3 the HD 6850.
        /// </summary>
        private static readonly string[] Cards =
        {
            "NVIDIA|GeForce GTX 580|67|72|44|2130|16|192|38|25|1048576|55|772000|2004000|1544000",
            "NVIDIA|GeForce GTS 450|51|55|39|1620|8|206|12|9|524288|40|783000|1804000|1566000",
            "ATI|Radeon Display Output|1|5|20|100|1100|4800|30000|10|900|10000|10000|900|1|0|4",
            "ATI|ATI Radeon HD 5870|1|5|20|100|1100|4800|64600|35|1870|50025|120000|1163|47|2|16",
            "ATI|AMD Radeon HD 6850|0|1|20|100|0|0|41000|20|1500|25000|30000|950|3|0|8",
        };

        /// <summary>
        /// Dump writes its report to this desktop path, and the dump tests read it back from here.
        /// </summary>
        private static readonly string DumpFile = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\GPU Dump.txt";

        private static void WriteCards(params string[] lines)
        {
            // Overwrites the whole file, so passing one line leaves exactly one card.
            File.WriteAllLines(Environment.GetEnvironmentVariable("GPU_STUB_CARDS"), lines);
        }

        private static IGPUMonitor NewMonitor()
        {
            // Writing before building means the monitor starts from this full set, not whatever an
            // earlier test left.
            WriteCards(Cards);
            return new GPUMonitor();
        }

        private static int[] Read(IGPUMonitor monitor, Func<int, int> getter)
        {
            // Calls the getter for each index below PhysicalGpuCount, so the array length equals
            // the card count.
            return Enumerable.Range(0, monitor.PhysicalGpuCount).Select(getter).ToArray();
        }

        [Fact]
        public void Cards_ListNvidiaFirstThenAtiAndAmdAdapters()
        {
            IGPUMonitor monitor = NewMonitor();
            Assert.Equal(4, monitor.PhysicalGpuCount);
            Assert.Equal(new[] { 1, 1, 0, 0 }, Read(monitor, monitor.GetGpuVendor));
            Assert.Equal(new[] { "GeForce GTX 580", "GeForce GTS 450", "ATI Radeon HD 5870", "AMD Radeon HD 6850" }, Enumerable.Range(0, 4).Select(monitor.GetGpuName));
        }

        [Fact]
        public void Temperatures_TakeGpuAndBoardSensorsAndRoundAtiMillidegrees()
        {
            IGPUMonitor monitor = NewMonitor();
            // ATI core readings are rounded from millidegrees: 64600 on the HD 5870 gives 65, and
            // 41000 on the HD 6850 gives 41. ATI and AMD cards give 0 for the board sensor.
            Assert.Equal(new[] { 67, 51, 65, 41 }, Read(monitor, monitor.GetGpuCoreTemperature));
            Assert.Equal(new[] { 44, 39, 0, 0 }, Read(monitor, monitor.GetGpuAmbientTemperature));
        }

        [Fact]
        public void Clocks_AreInKhzForBothVendors()
        {
            IGPUMonitor monitor = NewMonitor();
            // ATI clock fields come back ten times larger: the HD 5870's 50025 becomes 500250 kHz,
            // which the dump prints as 500MHz. ATI and AMD report no shader clock.
            Assert.Equal(new[] { 772000, 783000, 500250, 250000 }, Read(monitor, monitor.GetGpuCoreClock));
            Assert.Equal(new[] { 2004000, 1804000, 1200000, 300000 }, Read(monitor, monitor.GetGpuPhysicalMemoryClock));
            Assert.Equal(new[] { 1544000, 1566000, 0, 0 }, Read(monitor, monitor.GetGpuShaderClock));
        }

        [Fact]
        public void Fan_ReadsOnlyWhatTheAtiFanFlagsAllow()
        {
            IGPUMonitor monitor = NewMonitor();
            // Level and RPM are read separately: the HD 6850 reports level 20 but 0 RPM, although
            // its line carries 1500 where the HD 5870 carries 1870.
            Assert.Equal(new[] { 55, 40, 35, 20 }, Read(monitor, monitor.GetGpuCoolerLevel));
            Assert.Equal(new[] { 2130, 1620, 1870, 0 }, Read(monitor, monitor.GetGpuCoolerRPM));
        }

        [Fact]
        public void Load_ReadsUsageMemoryLanesAndArchitecture()
        {
            IGPUMonitor monitor = NewMonitor();
            Assert.Equal(new[] { 38, 12, 47, 3 }, Read(monitor, monitor.GetGpuUsageLevel));
            // Memory size, memory use and the architecture value are 0 for ATI and AMD cards,
            // which still report bus lanes.
            Assert.Equal(new[] { 1048576, 524288, 0, 0 }, Read(monitor, monitor.GetGpuPhysicalMemorySize));
            Assert.Equal(new[] { 25, 9, 0, 0 }, Read(monitor, monitor.GetGpuPhysicalMemoryUsageLevel));
            Assert.Equal(new[] { 16, 8, 16, 8 }, Read(monitor, monitor.GetGpuBusLanes));
            Assert.Equal(new[] { 192, 206, 0, 0 }, Read(monitor, monitor.GetGpuArchitectureInfo));
        }

        [Fact]
        public void Dump_WritesASectionPerCard()
        {
            NewMonitor().Dump();
            string dump = File.ReadAllText(DumpFile);
            // Splitting gives one more piece than there are markers, so four markers means one
            // section per counted card.
            Assert.Equal(4, dump.Split("Internal Index:").Length - 1);
            Assert.Contains("Name:             GeForce GTX 580", dump);
            Assert.Contains("GPU Clock:        772MHz", dump);
            Assert.Contains("GPU Temp:         67°C", dump);
            Assert.Contains("PCB Temp:         44°C", dump);
            // 1048576 shows as 1024MB, and 25% of it as 256MB.
            Assert.Contains("MemUsage:         25% ( 256MB / 1024MB )", dump);
            Assert.Contains("GPU Clock:        500MHz", dump);
        }

        [Fact]
        public void AtiGpuInfo_KeepsActiveAdaptersAndDumpsThem()
        {
            WriteCards(Cards);
            AtiGpuInfo ati = new AtiGpuInfo(true);
            // Only the HD 5870 is counted, although the monitor also lists the HD 6850.
            Assert.Equal(1, ati.PhysicalGpuCount);
            string dump = ati.GetDump();
            Assert.Contains("sName:                    ATI Radeon HD 5870[0]", dump);
            Assert.Contains("iMaxFanRPM:               4800", dump);
            // The expected text is built from the float so it follows the current culture's
            // decimal separator.
            Assert.Contains("fEngineClock:             " + 500.25f, dump);
            Assert.Contains("iFanSpeedValue:           1870", dump);
            Assert.Equal(1.163f, ati.GetGpuCurrentVoltage(0));
            // The name is checked straight after Simulate, the clock only after Refresh.
            ati.Simulate();
            Assert.Equal("ATI Radeon HD 4800", ati.GetGpuName(0));
            ati.Refresh();
            Assert.Equal(250000, ati.GetGpuClocks(0).GpuClock);
            Assert.Contains("sName:                    ATI Radeon HD 4800[0]", ati.GetDump());
            // The second Dispose must not throw, and a reader made afterwards still finds the
            // adapter.
            ati.Dispose();
            ati.Dispose();
            Assert.Equal(1, new AtiGpuInfo(true).PhysicalGpuCount);
        }

        [Fact]
        public void NvidiaGpuInfo_RefreshPicksUpAChangedCardCount()
        {
            WriteCards(Cards);
            NvidiaGpuInfo nvidia = new NvidiaGpuInfo();
            Assert.Equal(2, nvidia.PhysicalGpuCount);
            Assert.True(nvidia.NTuneAvailable);
            // Cutting the file to one NVIDIA card shows up after RefreshGpuHandles.
            WriteCards(Cards[0]);
            nvidia.RefreshGpuHandles();
            Assert.Equal(1, nvidia.PhysicalGpuCount);
        }

        [Fact]
        public void Getters_GiveZeroOrEmptyAtTheCount()
        {
            IGPUMonitor monitor = NewMonitor();
            Func<int, int>[] getters = { monitor.GetGpuVendor, monitor.GetGpuArchitectureInfo, monitor.GetGpuBusLanes, monitor.GetGpuCoreTemperature, monitor.GetGpuAmbientTemperature, monitor.GetGpuCoolerRPM, monitor.GetGpuCoolerLevel, monitor.GetGpuUsageLevel, monitor.GetGpuCoreClock, monitor.GetGpuShaderClock, monitor.GetGpuPhysicalMemoryClock, monitor.GetGpuPhysicalMemoryUsageLevel, monitor.GetGpuPhysicalMemorySize };
            // Index 4 equals the count, one past the last card: every getter gives 0 and the name
            // is empty, with no exception.
            Assert.All(getters, getter => Assert.Equal(0, getter(4)));
            Assert.Equal("", monitor.GetGpuName(4));
        }

        [Fact]
        public void NoCardFile_GivesNoCardsAndStillDumps()
        {
            // Without the card file the monitor finds no cards. Deleting the old dump makes the
            // text read below come from this Dump alone.
            File.Delete(Environment.GetEnvironmentVariable("GPU_STUB_CARDS"));
            File.Delete(DumpFile);
            IGPUMonitor monitor = new GPUMonitor();
            Assert.Equal(0, monitor.PhysicalGpuCount);
            monitor.Dump();
            Assert.DoesNotContain("Internal Index:", File.ReadAllText(DumpFile));
        }

        [Fact]
        public void Cache_KeepsTemperaturesAndClocksFor800Ms()
        {
            IGPUMonitor monitor = NewMonitor();
            Assert.Equal(67, monitor.GetGpuCoreTemperature(0));
            Assert.Equal(772000, monitor.GetGpuCoreClock(0));
            // The file now holds only the first card, with new values. Old readings persist until
            // the 900 ms sleep outlasts the 800 ms cache.
            WriteCards(Cards[0].Replace("|67|", "|80|").Replace("|772000|", "|900000|"));
            Assert.Equal(67, monitor.GetGpuCoreTemperature(0));
            Assert.Equal(772000, monitor.GetGpuCoreClock(0));
            Thread.Sleep(900);
            Assert.Equal(80, monitor.GetGpuCoreTemperature(0));
            Assert.Equal(900000, monitor.GetGpuCoreClock(0));
        }
    }
}
