/*
 * Reads graphics-adapter sensor data through the ADL library, which is loaded at run time rather
 * than linked. The static ADL class loads the DLL on first use, looks up each entry point by name
 * once and caches it as a delegate, with null standing for a missing one. AtiGpuInfo starts an ADL
 * session and enumerates adapters. It keeps those named "ATI …" or "AMD …" in parallel lists of
 * adapter indexes and static info, then takes live readings into a third list at the same
 * positions. Most getters refresh those readings at most every 800 ms and read them by position,
 * returning zero for an index past the end. Dispose ends the session and unloads the library.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;


namespace GPU
{
    /// <summary>
    /// Clock readings for one GPU as whole numbers. The ATI path fills GpuClock and MemoryClock as
    /// the scaled ADL value times 1000 and always leaves ShaderClock at 0. A new instance is all
    /// zeros, which is what callers get for an index past the end.
    /// </summary>
    public class GpuClocks
    {
        public int GpuClock;
        public int MemoryClock;
        public int ShaderClock;
    }
}
namespace GPU.ATI
{
    /// <summary>
    /// The set of kept adapters and their static info are fixed when the instance is built, while
    /// live readings are rebuilt on refresh. Positions 0 to PhysicalGpuCount-1 are the
    /// physicalGpuIndex values the getters accept.
    /// </summary>
    public class AtiGpuInfo : IGPUInfo, IDisposable
    {
        /// <summary>
        /// Keeps inactive adapters too, since it passes false; the name filter still applies.
        /// lastUpdate starts at MinValue, so the first throttled getter reads the adapters again.
        /// </summary>
        public AtiGpuInfo()
        {
            activeAdapterIndexes = new List<int>();
            staticInfos = new List<AtiAdapterStaticInfo>();
            liveInfos = new List<AtiAdapterLiveInfo>();
            // Used only by Simulate to vary its fake readings.
            rnd = new Random();
            lastUpdate = DateTime.MinValue;
            // Static info must exist before live readings are taken, because updateLiveInfos looks
            // up staticInfos at the same position to decide which fan readings to request.
            RefreshActiveAdapterIndexes(false);
            updateLiveInfos();
        }

        /// <summary>
        /// When Active is true, only adapters that ADL reports as active are kept. A first set of
        /// live readings is taken here too, so liveInfos lines up with the kept adapters.
        /// </summary>
        public AtiGpuInfo(bool Active)
        {
            activeAdapterIndexes = new List<int>();
            staticInfos = new List<AtiAdapterStaticInfo>();
            liveInfos = new List<AtiAdapterLiveInfo>();
            rnd = new Random();
            RefreshActiveAdapterIndexes(Active);
            updateLiveInfos();
        }

        /// <summary>
        /// The ADL state is static, so this unloads the library for every AtiGpuInfo in the
        /// process. Destroy runs first because FreeLib clears the cached delegate. If the library
        /// was already unloaded, reading ADL_Main_Control_Destroy loads it again before FreeLib
        /// frees it.
        /// </summary>
        public void Dispose()
        {
            if (ADL.ADL_Main_Control_Destroy != null)
            {
                ADL.ADL_Main_Control_Destroy();
            }
            ADL.FreeLib();
        }

        /// <summary>
        /// Text dump of every kept adapter, pairing static and live info by the same position. Both
        /// constructors and Simulate fill liveInfos with activeAdapterCount entries.
        /// </summary>
        public string GetDump()
        {
            StringBuilder sb = new StringBuilder();
            // Bounded by activeAdapterCount, not by the list lengths; with no kept adapters the
            // dump is an empty string.
            for (int i =0; i < activeAdapterCount;i++ )
            {
                AtiAdapterStaticInfo ati = staticInfos[i];
                sb.AppendLine(String.Format("sName:                    {0}[{1}]", ati.sName,i));
                sb.AppendLine(String.Format("bActive:                  {0}",ati.bActive));
                sb.AppendLine(String.Format("iPresent:                 {0}",ati.iPresent));
                sb.AppendLine(String.Format("iExist:                   {0}",ati.iExist));
                sb.AppendLine(String.Format("bSupportsFanPercent:      {0}",ati.bSupportsFanPercent));
                sb.AppendLine(String.Format("bSupportsFanRPM:          {0}",ati.bSupportsFanRPM));
                sb.AppendLine(String.Format("iMaxFanPercent:           {0}",ati.iMaxFanPercent));
                sb.AppendLine(String.Format("iMinFanPercent:           {0}",ati.iMinFanPercent));
                sb.AppendLine(String.Format("iMaxFanRPM:               {0}", ati.iMaxFanRPM));
                sb.AppendLine(String.Format("iMinFanRPM:               {0}",ati.iMinFanRPM));

                AtiAdapterLiveInfo lt = liveInfos[i];
                sb.AppendLine(String.Format("fEngineClock:             {0}", lt.fEngineClock));
                sb.AppendLine(String.Format("fMemoryClock:             {0}", lt.fMemoryClock));
                sb.AppendLine(String.Format("fTemperature:             {0}", lt.fTemperature));
                sb.AppendLine(String.Format("fVddc:                    {0}", lt.fVddc));
                sb.AppendLine(String.Format("iActivityPercent:         {0}", lt.iActivityPercent));
                sb.AppendLine(String.Format("iCurrentBusLanes:         {0}", lt.iCurrentBusLanes));
                sb.AppendLine(String.Format("iCurrentPerformanceLevel: {0}", lt.iCurrentPerformanceLevel));
                sb.AppendLine(String.Format("iFanSpeedPercent:         {0}", lt.iFanSpeedPercent));
                sb.AppendLine(String.Format("iFanSpeedValue:           {0}", lt.iFanSpeedValue));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Replaces the adapter lists with one fake card. Later refreshes keep these values instead
        /// of reading the real adapters.
        /// </summary>
        public void Simulate()
        {
            staticInfos = new List<AtiAdapterStaticInfo>();
            AtiAdapterStaticInfo st = new AtiAdapterStaticInfo();
            st.sName = "ATI Radeon HD 4800";
            staticInfos.Add(st);
            liveInfos = new List<AtiAdapterLiveInfo>();
            AtiAdapterLiveInfo lt = new AtiAdapterLiveInfo();
            // Random.Next excludes its upper bound, so temperature falls in 47..82, fan percent in
            // 0..99 and RPM in 800..4599.
            lt.fTemperature = rnd.Next(47, 83);
            lt.iFanSpeedPercent = rnd.Next(0, 100);
            lt.iFanSpeedValue = rnd.Next(800, 4600);
            // The cast to float comes before the division, so 1623 gives 1.623 rather than integer
            // division's 1; the range is 1.5 to 1.699.
            lt.fVddc = (float)rnd.Next(1500, 1700) / 1000;
            lt.iActivityPercent = rnd.Next(0, 100);
            lt.iCurrentBusLanes = 16;
            lt.iCurrentPerformanceLevel = 0;
            // Fixed clock values; GetGpuClocks reports them as 250000 and 975000 after its
            // multiply by 1000.
            lt.fEngineClock = 250;
            lt.fMemoryClock = 975;
            liveInfos.Add(lt);
            // PhysicalGpuCount becomes 1. activeAdapterIndexes keeps the real indexes, but the
            // simulated flag makes updateLiveInfos return before it reads them.
            activeAdapterCount = 1;
            simulated = true;
        }

        /// <summary>
        /// Rebuilds liveInfos with one entry per adapter index, in scan order. A reading whose call
        /// fails or whose entry point is missing keeps its default value of 0. After Simulate the
        /// simulated readings stay.
        /// </summary>
        private void updateLiveInfos()
        {
            if (simulated)
            {
                return;
            }
            // A fresh list is built rather than cleared in place, and one entry is added per
            // adapter index, so its count ends equal to activeAdapterIndexes.
            liveInfos = new List<AtiAdapterLiveInfo>();

            int status = -1;
            int i = 0;

            foreach (int adapterIndex in activeAdapterIndexes)
            {
                AtiAdapterLiveInfo lt = new AtiAdapterLiveInfo();
                // Reset to -1 before each reading so a missing entry point counts as a failure
                // instead of inheriting the previous call's success.
                status = -1;
                ADLTemperature temperature = new ADLTemperature();
                if (ADL.ADL_Overdrive5_Temperature_Get != null)
                {
                    status = ADL.ADL_Overdrive5_Temperature_Get(adapterIndex, 0, out temperature);
                }
                // Only a successful call overwrites the default 0; for example, a reported 65400
                // becomes 65.4.
                if (status == ADL.ADL_SUCCESS)
                {
                    lt.fTemperature = (float)temperature.iTemperature / 1000; //adl returns milliC
                }

                // i tracks the position in activeAdapterIndexes, so staticInfos[i] is the same
                // adapter's info. Without percent support the call is skipped and iFanSpeedPercent
                // stays 0.
                if (staticInfos[i].bSupportsFanPercent)
                {
                    status = -1;
                    ADLFanSpeedValue fanSpeed = new ADLFanSpeedValue();
                    // The struct is passed by ref, so the speed type set here goes into the call
                    // and the same struct comes back with the speed in that unit.
                    fanSpeed.iSpeedType = ADL.ADL_DL_FANCTRL_SPEED_TYPE_PERCENT;

                    if (ADL.ADL_Overdrive5_FanSpeed_Get != null)
                    {
                        status = ADL.ADL_Overdrive5_FanSpeed_Get(adapterIndex, 0, ref fanSpeed);
                    }
                    if (status == ADL.ADL_SUCCESS)
                    {
                        lt.iFanSpeedPercent = fanSpeed.iFanSpeed;
                    }
                }
                // Same call with the RPM type; its result lands in iFanSpeedValue.
                if (staticInfos[i].bSupportsFanRPM)
                {
                    status = -1;
                    ADLFanSpeedValue fanSpeed = new ADLFanSpeedValue();
                    fanSpeed.iSpeedType = ADL.ADL_DL_FANCTRL_SPEED_TYPE_RPM;

                    if (ADL.ADL_Overdrive5_FanSpeed_Get != null)
                    {
                        status = ADL.ADL_Overdrive5_FanSpeed_Get(adapterIndex, 0, ref fanSpeed);
                    }
                    if (status == ADL.ADL_SUCCESS)
                    {
                        lt.iFanSpeedValue = fanSpeed.iFanSpeed;
                    }
                }

                status = -1;
                ADLPMActivity activity = new ADLPMActivity();
                if (ADL.ADL_Overdrive5_CurrentActivity_Get != null)
                {
                    status = ADL.ADL_Overdrive5_CurrentActivity_Get(adapterIndex, out activity);
                }
                if (status == ADL.ADL_SUCCESS)
                {
                    // The activity fields are copied together, so when this call fails all six
                    // stay 0. Voltage is divided by 1000, so 1200 becomes 1.2.
                    lt.fVddc = (float)activity.iVddc / 1000;
                    lt.iActivityPercent = activity.iActivityPercent;
                    lt.iCurrentBusLanes = activity.iCurrentBusLanes;
                    lt.iCurrentPerformanceLevel = activity.iCurrentPerformanceLevel;
                    // Clocks are divided by 100: 72500 becomes 725.0, and GetGpuClocks later
                    // multiplies by 1000.
                    lt.fEngineClock = (float)activity.iEngineClock / 100;
                    lt.fMemoryClock = (float)activity.iMemoryClock / 100;
                }

                liveInfos.Add(lt);
                // Advanced once per adapter, keeping liveInfos, staticInfos and
                // activeAdapterIndexes aligned by position.
                i++;
            }
            // Runs a full garbage collection at the end of every real refresh, whether throttled
            // or forced through Refresh.
            GC.Collect();
        }

        /// <summary>
        /// Rebuilds the kept-adapter lists from scratch. It starts an ADL session and fetches the
        /// adapter table. For each adapter whose active check succeeds and that passes the filters,
        /// it appends the index and static info at the same position. A missing entry point or
        /// failed call leaves the lists empty or shorter, with activeAdapterCount equal to the
        /// number kept.
        /// </summary>
        private void RefreshActiveAdapterIndexes(bool Active)
        {
            activeAdapterIndexes = new List<int>();
            staticInfos = new List<AtiAdapterStaticInfo>();
            activeAdapterCount = 0;

            int status = -1;
            int numAdapters = 0;

            if (ADL.ADL_Main_Control_Create != null)
            {
                // ADL_Main_Memory_Alloc is the allocation callback handed to ADL; it draws from
                // the CoTaskMem allocator.
                status = ADL.ADL_Main_Control_Create(ADL.ADL_Main_Memory_Alloc, 1);
            }

            // Without a session nothing is enumerated and PhysicalGpuCount stays 0.
            if (status == ADL.ADL_SUCCESS)
            {

                if (ADL.ADL_Adapter_NumberOfAdapters_Get != null)
                {
                    // numAdapters stays 0 if the entry point is missing, which skips the
                    // enumeration below.
                    ADL.ADL_Adapter_NumberOfAdapters_Get(ref numAdapters);
                }

                if (0 < numAdapters)
                {
                    ADLAdapterInfoArray adapterInfoList = new ADLAdapterInfoArray();

                    if (ADL.ADL_Adapter_AdapterInfo_Get != null)
                    {
                        IntPtr adapterBuffer = IntPtr.Zero;
                        // The buffer is sized to the whole ADLAdapterInfoArray struct, and the
                        // empty struct is copied in first, so ADL receives that size along with
                        // initialized memory.
                        int adlAdapterInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(adapterInfoList);
                        adapterBuffer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(adlAdapterInfoSize);

                        System.Runtime.InteropServices.Marshal.StructureToPtr(adapterInfoList, adapterBuffer, false);

                        if (ADL.ADL_Adapter_AdapterInfo_Get != null)
                        {
                            status = ADL.ADL_Adapter_AdapterInfo_Get(adapterBuffer, adlAdapterInfoSize);

                            if (status == ADL.ADL_SUCCESS)
                            {
                                // The filled buffer is copied back into a managed struct; entries
                                // 0..numAdapters-1 of its ADLAdapterInfo array are read below.
                                adapterInfoList = (ADLAdapterInfoArray)System.Runtime.InteropServices.Marshal.PtrToStructure(adapterBuffer, adapterInfoList.GetType());

                                int isActive = 0;
                                for (int i = 0; i < numAdapters; i++)
                                {
                                    if (ADL.ADL_Adapter_Active_Get != null)
                                    {
                                        status = ADL.ADL_Adapter_Active_Get(adapterInfoList.ADLAdapterInfo[i].AdapterIndex, ref isActive);
                                    }

                                    if (status == ADL.ADL_SUCCESS)
                                    {
                                        // With Active true, only adapters reporting a nonzero
                                        // active flag go on; with Active false, every adapter
                                        // whose check succeeded does.
                                        if ((isActive != 0) || (!Active))
                                        {
                                            AtiAdapterStaticInfo st = new AtiAdapterStaticInfo();
                                            // Records the real flag, so inactive adapters kept
                                            // with Active false show bActive false in the dump.
                                            st.bActive = isActive != 0;
                                            st.iPresent = adapterInfoList.ADLAdapterInfo[i].Present;
                                            st.iExist = adapterInfoList.ADLAdapterInfo[i].Exist;
                                            // Trimmed so the prefix test below and GetGpuName see
                                            // no surrounding whitespace.
                                            st.sName = adapterInfoList.ADLAdapterInfo[i].AdapterName.Trim();


                                            ADLFanSpeedInfo fanSpeedInfo = new ADLFanSpeedInfo();


                                            if (ADL.ADL_Overdrive5_FanSpeedInfo_Get != null)
                                            {
                                                status = ADL.ADL_Overdrive5_FanSpeedInfo_Get(adapterInfoList.ADLAdapterInfo[i].AdapterIndex, 0, out fanSpeedInfo);
                                            }

                                            // If fan info is unavailable both support flags stay
                                            // false. updateLiveInfos then never requests fan
                                            // speeds for this adapter, and its fan readings remain
                                            // 0.
                                            if (status == ADL.ADL_SUCCESS)
                                            {

                                                // Each flag is a bit test: iFlags 5 (bits 1 and 4)
                                                // sets both, while iFlags 1 sets percent only.
                                                st.bSupportsFanPercent = ((fanSpeedInfo.iFlags & ADL.ADL_DL_FANCTRL_SUPPORTS_PERCENT_READ) == ADL.ADL_DL_FANCTRL_SUPPORTS_PERCENT_READ);
                                                st.bSupportsFanRPM = ((fanSpeedInfo.iFlags & ADL.ADL_DL_FANCTRL_SUPPORTS_RPM_READ) == ADL.ADL_DL_FANCTRL_SUPPORTS_RPM_READ);
                                                st.iMaxFanPercent = fanSpeedInfo.iMaxPercent;
                                                st.iMinFanPercent = fanSpeedInfo.iMinPercent;
                                                st.iMaxFanRPM = fanSpeedInfo.iMaxRPM;
                                                st.iMinFanRPM = fanSpeedInfo.iMinRPM;
                                            }


                                            // Only names beginning with "ATI " or "AMD " are kept.
                                            // The comparison is case-sensitive, so "ati ..." is
                                            // dropped. The three updates happen together, which
                                            // keeps the lists aligned by position.
                                            if ((st.sName.StartsWith("ATI ")) || (st.sName.StartsWith("AMD ")))
                                            {
                                                activeAdapterIndexes.Add(adapterInfoList.ADLAdapterInfo[i].AdapterIndex);
                                                staticInfos.Add(st);
                                                activeAdapterCount++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Freed whether or not the info call succeeded; by then the struct has
                        // already been copied out.
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(adapterBuffer);
                    }
                }
            }
        }

        /// <summary>
        /// Throttles live readings: a refresh happens only when more than 800 ms have passed since
        /// the last throttled one. With lastUpdate at MinValue the first call always refreshes;
        /// calls at 0, 500 and 900 ms refresh at 0 and 900.
        /// </summary>
        private void refreshIfNeeded()
        {
            if (DateTime.Now - lastUpdate > TimeSpan.FromMilliseconds(800))
            {
                updateLiveInfos();
                // Stamped after the readings finish, so the 800 ms counts from the end of the
                // refresh.
                lastUpdate = DateTime.Now;
            }
        }

        /// <summary>
        /// Not read for this vendor; always 0.
        /// </summary>
        public int GetGpuArchitectureInfo(int physicalGpuIndex)
        {
            return 0;
        }

        public int GetGpuBusLanes(int physicalGpuIndex)
        {
            refreshIfNeeded();
            // Indexes at or past the end return 0; a negative index reaches the List indexer,
            // which throws ArgumentOutOfRangeException.
            if (physicalGpuIndex < liveInfos.Count)
            {
                return liveInfos[physicalGpuIndex].iCurrentBusLanes;
            }
            return 0;
        }

        public GpuClocks GetGpuClocks(int physicalGpuIndex)
        {
            refreshIfNeeded();
            GpuClocks clocks = new GpuClocks();
            if (physicalGpuIndex < liveInfos.Count)
            {
                // Math.Round before the cast turns the scaled value into whole units: 725.0 gives
                // 725000, and the simulated 250 gives 250000.
                clocks.GpuClock = (int)Math.Round(liveInfos[physicalGpuIndex].fEngineClock * 1000);
                clocks.MemoryClock = (int)Math.Round(liveInfos[physicalGpuIndex].fMemoryClock * 1000);
                clocks.ShaderClock = 0;
            }
            return clocks;
        }

        public int GetGpuCoolerLevel(int physicalGpuIndex)
        {
            refreshIfNeeded();
            if (physicalGpuIndex < liveInfos.Count)
            {
                // Filled only for adapters whose fan info reported percent-read support; otherwise
                // 0.
                return liveInfos[physicalGpuIndex].iFanSpeedPercent;
            }
            return 0;
        }

        public int GetGpuCoolerRPM(int physicalGpuIndex)
        {
            refreshIfNeeded();
            if (physicalGpuIndex < liveInfos.Count)
            {
                // The RPM reading, filled only when the adapter reported RPM-read support.
                return liveInfos[physicalGpuIndex].iFanSpeedValue;
            }
            return 0;
        }

        /// <summary>
        /// Does not call refreshIfNeeded, so it returns the voltage from the last refresh made by
        /// another getter, by Refresh or by the constructor.
        /// </summary>
        public float GetGpuCurrentVoltage(int physicalGpuIndex)
        {
            if (physicalGpuIndex < liveInfos.Count)
            {
                return liveInfos[physicalGpuIndex].fVddc;
            }
            return 0;
        }

        public string GetGpuName(int physicalGpuIndex)
        {
            // Names come from the construction-time scan or Simulate and never refresh; an index
            // past the end gives an empty string.
            if (physicalGpuIndex < staticInfos.Count)
            {
                return staticInfos[physicalGpuIndex].sName;
            }
            return "";
        }

        /// <summary>
        /// Always 0 here, as is the memory usage level below.
        /// </summary>
        public int GetGpuPhysicalMemorySize(int physicalGpuIndex)
        {
            return 0;
        }

        public int GetGpuPhysicalMemoryUsageLevel(int physicalGpuIndex)
        {
            return 0;
        }

        public GpuTemperatures GetGpuTemperatures(int physicalGpuIndex)
        {
            refreshIfNeeded();
            GpuTemperatures temp = new GpuTemperatures();
            if (physicalGpuIndex < liveInfos.Count)
            {
                // Math.Round rounds halves to even by default: 64.5 gives 64, 65.5 gives 66.
                // PcbTemperature is never read for these adapters.
                temp.GpuTemperature = (int)Math.Round(liveInfos[physicalGpuIndex].fTemperature);
                temp.PcbTemperature = 0;
            }
            return temp;
        }

        /// <summary>
        /// The activity percent from the last refresh, or 0 when the activity call failed.
        /// </summary>
        public int GetGpuUsageLevel(int physicalGpuIndex)
        {
            refreshIfNeeded();
            if (physicalGpuIndex < liveInfos.Count)
            {
                return liveInfos[physicalGpuIndex].iActivityPercent;
            }
            return 0;
        }

        /// <summary>
        /// Reads all adapters at once, ignoring the 800 ms throttle. lastUpdate is left unchanged,
        /// so a throttled getter may read again right after.
        /// </summary>
        public void Refresh()
        {
            updateLiveInfos();
        }

        /// <summary>
        /// Number of kept adapters: 0 when ADL is unavailable, 1 after Simulate.
        /// </summary>
        public int PhysicalGpuCount
        {
            get { return activeAdapterCount; }
        }


        int activeAdapterCount;
        /// <summary>
        /// ADL adapter indexes of the kept adapters; position k matches staticInfos[k] and
        /// liveInfos[k].
        /// </summary>
        List<int> activeAdapterIndexes;
        /// <summary>
        /// Time of the last throttled refresh; only refreshIfNeeded sets it.
        /// </summary>
        DateTime lastUpdate;
        List<AtiAdapterLiveInfo> liveInfos;
        Random rnd;
        /// <summary>
        /// Set by Simulate and never cleared, so the instance stays simulated from then on.
        /// </summary>
        bool simulated;
        List<AtiAdapterStaticInfo> staticInfos;

    }

    /// <summary>
    /// Live readings after the scaling in updateLiveInfos; any field whose call fails or is skipped
    /// stays at its default 0.
    /// </summary>
    public class AtiAdapterLiveInfo
    {
        public float fEngineClock;
        public float fMemoryClock;
        public float fTemperature;
        public float fVddc;
        public int iActivityPercent;
        public int iCurrentBusLanes;
        public int iCurrentPerformanceLevel;
        public int iFanSpeedPercent;
        public int iFanSpeedValue;
    }

    /// <summary>
    /// Loads the ADL library by file name and hands out its functions as cached delegates. Each
    /// getter looks its entry point up once. A null result means the library or that function is
    /// absent, and callers test for null before calling.
    /// </summary>
    static class ADL
    {
        #region constants
        internal const int ADL_DL_FANCTRL_FLAG_USER_DEFINED_SPEED = 1;
        /// <summary>
        /// Values for ADLFanSpeedValue.iSpeedType, choosing the unit of the fan speed a read
        /// returns.
        /// </summary>
        internal const int ADL_DL_FANCTRL_SPEED_TYPE_PERCENT = 1;
        internal const int ADL_DL_FANCTRL_SPEED_TYPE_RPM = 2;
        /// <summary>
        /// Bits of ADLFanSpeedInfo.iFlags; the adapter scan tests the read bits to decide which fan
        /// speeds updateLiveInfos requests.
        /// </summary>
        internal const int ADL_DL_FANCTRL_SUPPORTS_PERCENT_READ = 1;
        internal const int ADL_DL_FANCTRL_SUPPORTS_PERCENT_WRITE = 2;
        internal const int ADL_DL_FANCTRL_SUPPORTS_RPM_READ = 4;
        internal const int ADL_DL_FANCTRL_SUPPORTS_RPM_WRITE = 8;
        internal const int ADL_MAX_PATH = 256;
        internal const int ADL_MAX_ADAPTERS = 40;
        internal const int ADL_MAX_DISPLAYS = 40;
        internal const int ADL_MAX_DEVICENAME = 32;
        /// <summary>
        /// Status code the readers compare against; they use -1 as the value before any call is
        /// made.
        /// </summary>
        internal const int ADL_SUCCESS = 0;
        internal const int ADL_FAIL = -1;
        internal const int ADL_DRIVER_OK = 0;
        internal const int ADL_MAX_GLSYNC_PORTS = 8;
        internal const int ADL_MAX_GLSYNC_PORT_LEDS = 8;
        internal const int ADL_MAX_NUM_DISPLAYMODES = 1024;
        #endregion constants

        #region unmanaged_methods
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern int FreeLibrary(IntPtr hModule);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern IntPtr GetModuleHandle(string moduleName);

        /// <summary>
        /// GetProcAddress and LoadLibrary back the Lib property and the entry-point getters;
        /// FreeLibrary backs FreeLib.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern IntPtr GetProcAddress(IntPtr hModule, string procname);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern IntPtr LoadLibrary(string dllname);

        #endregion unmanaged_methods

        #region managed_methods

        /// <summary>
        /// Allocation callback given to ADL_Main_Control_Create. Memory comes from the CoTaskMem
        /// allocator, so ADL_Main_Memory_Free is its matching release.
        /// </summary>
        static IntPtr ADL_Main_Memory_Alloc_(int size)
        {
            return System.Runtime.InteropServices.Marshal.AllocCoTaskMem(size);
        }

        internal static void ADL_Main_Memory_Free(IntPtr buffer)
        {
            // A zero pointer is ignored rather than freed.
            if (System.IntPtr.Zero != buffer)
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(buffer);
            }
        }
        #endregion

        #region internal_getters_setters
        /// <summary>
        /// The _Check flag makes the lookup happen at most once per loaded library, even when the
        /// function is missing, so later reads return the cached null without calling
        /// GetProcAddress again. This one tests each adapter's active state during the scan.
        /// </summary>
        internal static ADL_Adapter_Active_Get ADL_Adapter_Active_Get
        {
            get
            {
                if ((!ADL_Adapter_Active_Get_Check) && (ADL_Adapter_Active_Get_ == null))
                {
                    ADL_Adapter_Active_Get_Check = true;

                    IntPtr proc = GetProcAddress(ADL.Lib, "ADL_Adapter_Active_Get");
                    if (proc != System.IntPtr.Zero)
                    {
                        ADL_Adapter_Active_Get_ = (ADL_Adapter_Active_Get)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(proc, typeof(ADL_Adapter_Active_Get));
                    }
                }
                return ADL_Adapter_Active_Get_;
            }
        }
        /// <summary>
        /// Fills the adapter table that RefreshActiveAdapterIndexes copies into
        /// ADLAdapterInfoArray.
        /// </summary>
        internal static ADL_Adapter_AdapterInfo_Get ADL_Adapter_AdapterInfo_Get
        {
            get
            {
                if ((!ADL_Adapter_AdapterInfo_Get_Check) && (ADL_Adapter_AdapterInfo_Get_ == null))
                {
                    ADL_Adapter_AdapterInfo_Get_Check = true;

                    IntPtr proc = GetProcAddress(ADL.Lib, "ADL_Adapter_AdapterInfo_Get");
                    if (proc != System.IntPtr.Zero)
                    {
                        ADL_Adapter_AdapterInfo_Get_ = (ADL_Adapter_AdapterInfo_Get)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(proc, typeof(ADL_Adapter_AdapterInfo_Get));
                    }
                }
                return ADL_Adapter_AdapterInfo_Get_;
            }
        }

        /// <summary>
        /// Gives the adapter count that bounds the enumeration loop.
        /// </summary>
        internal static ADL_Adapter_NumberOfAdapters_Get ADL_Adapter_NumberOfAdapters_Get
        {
            get
            {
                if ((!ADL_Adapter_NumberOfAdapters_Get_Check) && (ADL_Adapter_NumberOfAdapters_Get_ == null))
                {
                    ADL_Adapter_NumberOfAdapters_Get_Check = true;

                    IntPtr proc = GetProcAddress(ADL.Lib, "ADL_Adapter_NumberOfAdapters_Get");
                    if (proc != System.IntPtr.Zero)
                    {
                        ADL_Adapter_NumberOfAdapters_Get_ = (ADL_Adapter_NumberOfAdapters_Get)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(proc, typeof(ADL_Adapter_NumberOfAdapters_Get));
                    }
                }
                return ADL_Adapter_NumberOfAdapters_Get_;
            }
        }
        internal static ADL_Display_DisplayInfo_Get ADL_Display_DisplayInfo_Get
        {
            get
            {
                if ((!ADL_Display_DisplayInfo_Get_Check) && (ADL_Display_DisplayInfo_Get_ == null))
                {
                    ADL_Display_DisplayInfo_Get_Check = true;

                    IntPtr proc = GetProcAddress(ADL.Lib, "ADL_Display_DisplayInfo_Get");
                    if (proc != System.IntPtr.Zero)
                    {
                        ADL_Display_DisplayInfo_Get_ = (ADL_Display_DisplayInfo_Get)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(proc, typeof(ADL_Display_DisplayInfo_Get));
                    }
                }
                return ADL_Display_DisplayInfo_Get_;
            }
        }
        /// <summary>
        /// Starts the ADL session; a null here leaves every AtiGpuInfo with no adapters.
        /// </summary>
        internal static ADL_Main_Control_Create ADL_Main_Control_Create
        {
            get
            {
                if ((!ADL_Main_Control_Create_Check) && (ADL_Main_Control_Create_ == null))
                {
                    ADL_Main_Control_Create_Check = true;

                    IntPtr proc = GetProcAddress(ADL.Lib, "ADL_Main_Control_Create");

                    if (proc != System.IntPtr.Zero)
                    {
                        ADL_Main_Control_Create_ = (ADL_Main_Control_Create)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(proc, typeof(ADL_Main_Control_Create));
                    }
                }
                return ADL_Main_Control_Create_;
            }
        }


        /// <summary>
        /// Called by Dispose before FreeLib.
        /// </summary>
        internal static ADL_Main_Control_Destroy ADL_Main_Control_Destroy
        {
            get
            {
                if ((!ADL_Main_Control_Destroy_Check) && (ADL_Main_Control_Destroy_ == null))
                {
                    ADL_Main_Control_Destroy_Check = true;

                    IntPtr proc = GetProcAddress(ADL.Lib, "ADL_Main_Control_Destroy");

                    if (proc != System.IntPtr.Zero)
                    {
                        ADL_Main_Control_Destroy_ = (ADL_Main_Control_Destroy)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(proc, typeof(ADL_Main_Control_Destroy));
                    }
                }
                return ADL_Main_Control_Destroy_;
            }
        }
        /// <summary>
        /// Supplies clocks, voltage, activity and bus lanes in one call per adapter.
        /// </summary>
        internal static ADL_Overdrive5_CurrentActivity_Get ADL_Overdrive5_CurrentActivity_Get
        {
            get
            {
                if ((!ADL_Overdrive5_CurrentActivity_Get_Check) && (ADL_Overdrive5_CurrentActivity_Get_ == null))
                {
                    ADL_Overdrive5_CurrentActivity_Get_Check = true;

                    IntPtr proc = GetProcAddress(ADL.Lib, "ADL_Overdrive5_CurrentActivity_Get");

                    if (proc != System.IntPtr.Zero)
                    {
                        ADL_Overdrive5_CurrentActivity_Get_ = (ADL_Overdrive5_CurrentActivity_Get)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(proc, typeof(ADL_Overdrive5_CurrentActivity_Get));
                    }
                }
                return ADL_Overdrive5_CurrentActivity_Get_;
            }
        }
        /// <summary>
        /// Read once per supported unit per adapter on each refresh.
        /// </summary>
        internal static ADL_Overdrive5_FanSpeed_Get ADL_Overdrive5_FanSpeed_Get
        {
            get
            {
                if ((!ADL_Overdrive5_FanSpeed_Get_Check) && (ADL_Overdrive5_FanSpeed_Get_ == null))
                {
                    ADL_Overdrive5_FanSpeed_Get_Check = true;

                    IntPtr proc = GetProcAddress(ADL.Lib, "ADL_Overdrive5_FanSpeed_Get");

                    if (proc != System.IntPtr.Zero)
                    {
                        ADL_Overdrive5_FanSpeed_Get_ = (ADL_Overdrive5_FanSpeed_Get)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(proc, typeof(ADL_Overdrive5_FanSpeed_Get));
                    }
                }
                return ADL_Overdrive5_FanSpeed_Get_;
            }
        }
        /// <summary>
        /// Queried once per adapter at scan time to learn which fan readings are supported.
        /// </summary>
        internal static ADL_Overdrive5_FanSpeedInfo_Get ADL_Overdrive5_FanSpeedInfo_Get
        {
            get
            {
                if ((!ADL_Overdrive5_FanSpeedInfo_Get_Check) && (ADL_Overdrive5_FanSpeedInfo_Get_ == null))
                {
                    ADL_Overdrive5_FanSpeedInfo_Get_Check = true;

                    IntPtr proc = GetProcAddress(ADL.Lib, "ADL_Overdrive5_FanSpeedInfo_Get");

                    if (proc != System.IntPtr.Zero)
                    {
                        ADL_Overdrive5_FanSpeedInfo_Get_ = (ADL_Overdrive5_FanSpeedInfo_Get)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(proc, typeof(ADL_Overdrive5_FanSpeedInfo_Get));
                    }
                }
                return ADL_Overdrive5_FanSpeedInfo_Get_;
            }
        }

        /// <summary>
        /// Temperature reading taken on every refresh.
        /// </summary>
        internal static ADL_Overdrive5_Temperature_Get ADL_Overdrive5_Temperature_Get
        {
            get
            {
                if ((!ADL_Overdrive5_Temperature_Get_Check) && (ADL_Overdrive5_Temperature_Get_ == null))
                {
                    ADL_Overdrive5_Temperature_Get_Check = true;

                    IntPtr proc = GetProcAddress(ADL.Lib, "ADL_Overdrive5_Temperature_Get");

                    if (proc != System.IntPtr.Zero)
                    {
                        ADL_Overdrive5_Temperature_Get_ = (ADL_Overdrive5_Temperature_Get)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(proc, typeof(ADL_Overdrive5_Temperature_Get));
                    }
                }
                return ADL_Overdrive5_Temperature_Get_;
            }
        }

        /// <summary>
        /// Loads on first access. A 32-bit process (IntPtr.Size 4) uses atiadlxy.dll when that file
        /// exists in the system folder, otherwise atiadlxx.dll. If LoadLibrary fails, lib stays
        /// zero and the next access tries again.
        /// </summary>
        internal static System.IntPtr Lib
        {
            get
            {
                if (lib == System.IntPtr.Zero)
                {
                    string filename = "atiadlxx.dll";
                    if ((IntPtr.Size == 4) && (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System)+"\\atiadlxy.dll")))
                    {
                        filename = "atiadlxy.dll";
                    }

                    lib = LoadLibrary(filename);
                }
                return lib;
            }
        }
        #endregion

        #region internal_members

        static ADL_Adapter_Active_Get ADL_Adapter_Active_Get_ = null;

        static bool ADL_Adapter_Active_Get_Check = false;

        static ADL_Adapter_AdapterInfo_Get ADL_Adapter_AdapterInfo_Get_ = null;

        static bool ADL_Adapter_AdapterInfo_Get_Check = false;

        static ADL_Adapter_NumberOfAdapters_Get ADL_Adapter_NumberOfAdapters_Get_ = null;

        static bool ADL_Adapter_NumberOfAdapters_Get_Check = false;

        static ADL_Display_DisplayInfo_Get ADL_Display_DisplayInfo_Get_ = null;

        static bool ADL_Display_DisplayInfo_Get_Check = false;

        static ADL_Main_Control_Create ADL_Main_Control_Create_ = null;

        static bool ADL_Main_Control_Create_Check = false;

        static ADL_Main_Control_Destroy ADL_Main_Control_Destroy_ = null;

        static bool ADL_Main_Control_Destroy_Check = false;

        /// <summary>
        /// Kept in a static field so the delegate stays reachable while native code may call back
        /// through it.
        /// </summary>
        internal static ADL_Main_Memory_Alloc ADL_Main_Memory_Alloc = ADL_Main_Memory_Alloc_;

        static ADL_Overdrive5_CurrentActivity_Get ADL_Overdrive5_CurrentActivity_Get_ = null;

        static bool ADL_Overdrive5_CurrentActivity_Get_Check = false;

        static ADL_Overdrive5_FanSpeed_Get ADL_Overdrive5_FanSpeed_Get_ = null;

        static bool ADL_Overdrive5_FanSpeed_Get_Check = false;

        static ADL_Overdrive5_FanSpeedInfo_Get ADL_Overdrive5_FanSpeedInfo_Get_ = null;

        static bool ADL_Overdrive5_FanSpeedInfo_Get_Check = false;

        static ADL_Overdrive5_Temperature_Get ADL_Overdrive5_Temperature_Get_ = null;

        static bool ADL_Overdrive5_Temperature_Get_Check = false;

        /// <summary>
        /// Module handle; zero means not loaded.
        /// </summary>
        static IntPtr lib = System.IntPtr.Zero;
        #endregion internal_members

        /// <summary>
        /// lib and the cached entry points are cleared after the library is freed, so a later
        /// access loads the library and looks the entry points up again.
        /// </summary>
        internal static void FreeLib()
        {
            // Does nothing when the library is not loaded. ADL_Main_Memory_Alloc is not a lookup,
            // so it is not reset.
            if (lib != System.IntPtr.Zero)
            {
                FreeLibrary(lib);
                lib = System.IntPtr.Zero;
                ADL_Adapter_Active_Get_ = null;
                ADL_Adapter_Active_Get_Check = false;
                ADL_Adapter_AdapterInfo_Get_ = null;
                ADL_Adapter_AdapterInfo_Get_Check = false;
                ADL_Adapter_NumberOfAdapters_Get_ = null;
                ADL_Adapter_NumberOfAdapters_Get_Check = false;
                ADL_Display_DisplayInfo_Get_ = null;
                ADL_Display_DisplayInfo_Get_Check = false;
                ADL_Main_Control_Create_ = null;
                ADL_Main_Control_Create_Check = false;
                ADL_Main_Control_Destroy_ = null;
                ADL_Main_Control_Destroy_Check = false;
                ADL_Overdrive5_CurrentActivity_Get_ = null;
                ADL_Overdrive5_CurrentActivity_Get_Check = false;
                ADL_Overdrive5_FanSpeed_Get_ = null;
                ADL_Overdrive5_FanSpeed_Get_Check = false;
                ADL_Overdrive5_FanSpeedInfo_Get_ = null;
                ADL_Overdrive5_FanSpeedInfo_Get_Check = false;
                ADL_Overdrive5_Temperature_Get_ = null;
                ADL_Overdrive5_Temperature_Get_Check = false;
            }
        }
    }
}
