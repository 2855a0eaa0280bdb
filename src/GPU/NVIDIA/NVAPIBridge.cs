/*
 * Mirrors a native thermal-settings block: a version and count header followed by an inline array
 * of sensor records, whose length is fixed by NVAPI_MAX_THERMAL_SENSORS_PER_GPU.
 */
using System.Runtime.InteropServices;
namespace GPU.NVIDIA
{
    public struct NV_GPU_THERMAL_SENSOR
    {
        public NV_THERMAL_CONTROLLER controller;
        public uint defaultMinTemp;
        public uint defaultMaxTemp;
        public uint currentTemp;
        public NV_THERMAL_TARGET target;
    }

    public struct NV_GPU_THERMAL_SETTINGS
    {
        public uint version;
        public uint count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NVAPI_CONST.NVAPI_MAX_THERMAL_SENSORS_PER_GPU)]
        public NV_GPU_THERMAL_SENSOR[] sensor;
    }
}
