/*
 * Reports sensor and identity data for NVIDIA GPUs through two native wrappers: nvapiWrapper for
 * calls that need a per-GPU handle, and ntuneWrapper for calls that take the card index directly.
 * The constructor enumerates physical GPUs once into gpuHandles and physicalGpuCount. The
 * handle-based getters check the index against that count, call the wrapper, and fall back to a
 * default value when the index is out of range or the native call fails. Several methods force a
 * full garbage collection before returning. NVAPI_CONST holds the API's size limits and the
 * version tag for the thermal settings structure.
 */
using System;
using System.Runtime.InteropServices;

namespace GPU.NVIDIA
{
    public class NvidiaGpuInfo : IGPUInfo
    {
        /// <summary>
        /// Number of valid leading entries in gpuHandles. It stays 0 until an enumeration succeeds,
        /// and while it is 0 every handle-based getter returns its default.
        /// </summary>
        private int physicalGpuCount = 0;
        /// <summary>
        /// Sized to NVAPI_MAX_PHYSICAL_GPUS (64); only the first physicalGpuCount entries are
        /// meaningful.
        /// </summary>
        private IntPtr[] gpuHandles = new IntPtr[NVAPI_CONST.NVAPI_MAX_PHYSICAL_GPUS];

        private ntuneWrapper ntw = new ntuneWrapper();
        private nvapiWrapper nvw = new nvapiWrapper();

        public NvidiaGpuInfo()
        {
            RefreshGpuHandles();
        }

        public int GetGpuArchitectureInfo(int physicalGpuIndex)
        {
            return ntw.GetArchInfo(physicalGpuIndex);
        }

        /// <summary>
        /// Value starts at 0 and is overwritten only when the wrapper reports NVAPI_OK, so an
        /// out-of-range index or a failed call yields 0 lanes.
        /// </summary>
        public int GetGpuBusLanes(int physicalGpuIndex)
        {
            int Value = 0;
            if (physicalGpuIndex < physicalGpuCount)
                nvw.GPU_GetCurrentPCIEDownstreamWidth(gpuHandles[physicalGpuIndex], ref Value);
            GC.Collect();
            return Value;
        }

        /// <summary>
        /// The index goes straight to ntuneWrapper without a check against physicalGpuCount. The
        /// three clocks are filled in place through ref fields of the new GpuClocks.
        /// </summary>
        public GpuClocks GetGpuClocks(int physicalGpuIndex)
        {
            GpuClocks ret = new GpuClocks();
            ntw.GetGpuClocks(physicalGpuIndex, ref ret.GpuClock, ref ret.MemoryClock, ref ret.ShaderClock);
            return ret;
        }

        public int GetGpuCoolerLevel(int physicalGpuIndex)
        {
            return ntw.GetGpuCoolerLevel(physicalGpuIndex);
        }

        public int GetGpuCoolerRPM(int physicalGpuIndex)
        {
            int Value = 0;
            if (physicalGpuIndex < physicalGpuCount)
                nvw.GPU_GetTachReading(gpuHandles[physicalGpuIndex], ref Value);
            GC.Collect();
            return Value;
        }

        /// <summary>
        /// Returns an empty string for an out-of-range index or a failed call; Trim removes leading
        /// and trailing whitespace from the decoded name.
        /// </summary>
        public string GetGpuName(int physicalGpuIndex)
        {
            string Value = "";
            if (physicalGpuIndex < physicalGpuCount)
            {
                nvw.GPU_GetFullName(gpuHandles[physicalGpuIndex], ref Value);
            }
            GC.Collect();
            return Value.Trim();
        }

        public int GetGpuPhysicalMemorySize(int physicalGpuIndex)
        {
            return ntw.GetPhysicalMemSizeKB(physicalGpuIndex);
        }

        public int GetGpuPhysicalMemoryUsageLevel(int physicalGpuIndex)
        {
            return ntw.GetPhysicalMemUsage(physicalGpuIndex);
        }

        /// <summary>
        /// Asks for all thermal targets at once, then walks the count returned sensors. A GPU
        /// target fills GpuTemperature, a board target fills PcbTemperature, and any other target
        /// is ignored; a later sensor with the same target overwrites an earlier one. On failure
        /// both fields keep the values the new GpuTemperatures was constructed with.
        /// </summary>
        public GpuTemperatures GetGpuTemperatures(int physicalGpuIndex)
        {
            GpuTemperatures ret = new GpuTemperatures();
            if (physicalGpuIndex < physicalGpuCount)
            {
                NV_GPU_THERMAL_SETTINGS tmpThermalSettings = new NV_GPU_THERMAL_SETTINGS();
                if (nvw.GPU_GetThermalSettings(gpuHandles[physicalGpuIndex], (uint)NV_THERMAL_TARGET.NVAPI_THERMAL_TARGET_ALL, ref tmpThermalSettings) == NvAPI_Status.NVAPI_OK)
                {
                    for (int i = 0; i < tmpThermalSettings.count; i++)
                    {
                        switch (tmpThermalSettings.sensor[i].target)
                        {
                            case NV_THERMAL_TARGET.NVAPI_THERMAL_TARGET_GPU: ret.GpuTemperature = (int)tmpThermalSettings.sensor[i].currentTemp; break;
                            case NV_THERMAL_TARGET.NVAPI_THERMAL_TARGET_BOARD: ret.PcbTemperature = (int)tmpThermalSettings.sensor[i].currentTemp; break;
                        }
                    }
                }
            }
            GC.Collect();
            return ret;
        }

        public int GetGpuUsageLevel(int physicalGpuIndex)
        {
            return ntw.GetGpuUsage(physicalGpuIndex);
        }

        public void RefreshGpuHandles()
        {
            // A fresh array is made on every refresh. If enumeration fails, gpuHandles and
            // physicalGpuCount keep their previous values, which are no GPUs on the first call.
            IntPtr[] tmpGpuHandles = new IntPtr[NVAPI_CONST.NVAPI_MAX_PHYSICAL_GPUS];
            uint tmpPhysicalGpuCount = 0;
            if (nvw.EnumPhysicalGPUs(ref tmpGpuHandles, ref tmpPhysicalGpuCount) == NvAPI_Status.NVAPI_OK)
            {
                gpuHandles = tmpGpuHandles;
                physicalGpuCount = (int)tmpPhysicalGpuCount;
            }
            GC.Collect();
        }

        public bool NTuneAvailable { get { return ntw.NvsuLibAvailable; } }

        public int PhysicalGpuCount { get { return physicalGpuCount; } }
    }

    public class NVAPI_CONST
    {
        public const uint NVAPI_MAX_AVAILABLE_GPU_TOPOLOGIES = 256;

        public const uint NVAPI_MAX_DISPLAY_HEADS = 2;

        public const uint NVAPI_MAX_DISPLAYS = 128;

        public const uint NVAPI_MAX_GPU_PER_TOPOLOGY = 8;

        public const uint NVAPI_MAX_GPU_TOPOLOGIES = 64;

        public const uint NVAPI_MAX_LOGICAL_GPUS = 64;

        public const uint NVAPI_MAX_PHYSICAL_GPUS = 64;

        public const uint NVAPI_MAX_THERMAL_SENSORS_PER_GPU = 3;

        /// <summary>
        /// Because &lt;&lt; binds tighter than |, this is the marshaled struct size in the low bits
        /// with bit 16 set for version 1; a 100-byte struct, for instance, would give 65536 | 100 =
        /// 65636. It is static rather than const because Marshal.SizeOf runs at run time, and it
        /// follows any change to the struct's layout.
        /// </summary>
        public static uint NV_GPU_THERMAL_SETTINGS_VER = (uint)Marshal.SizeOf(typeof(NV_GPU_THERMAL_SETTINGS)) | 1 << 16;
    }
}
