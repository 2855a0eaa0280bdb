/*
 * Loads the NVAPI driver library at run time and exposes a handful of its GPU queries as managed
 * methods returning NvAPI_Status. The constructor picks the 32- or 64-bit library by pointer size,
 * resolves nvapi_QueryInterface by name and calls Initialize through it. Only after Initialize
 * succeeds does it look up the remaining functions by numeric ID. Each public method checks its
 * delegate first and returns NVAPI_NO_IMPLEMENTATION if it was never resolved; otherwise it
 * marshals through unmanaged buffers and writes outputs back only on NVAPI_OK.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GPU.NVIDIA
{
    public class nvapiWrapper : IDisposable
    {
        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        internal static extern int FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procname);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr LoadLibrary(string dllname);

        /// <summary>
        /// Module handle from LoadLibrary; zero when the library could not be loaded, in which case
        /// no delegate gets resolved.
        /// </summary>
        private IntPtr lib;

        /// <summary>
        /// Each delegate stays null unless initNVAPI resolves it, and a null delegate is what makes
        /// the matching public method return NVAPI_NO_IMPLEMENTATION.
        /// </summary>
        private NvAPI_EnumPhysicalGPUs nvapiEnumPhysicalGPUs;
        private NvAPI_GPU_GetCurrentPCIEDownstreamWidth nvapiGPUGetCurrentPCIEDownstreamWidth;
        private NvAPI_GPU_GetFullName nvapiGPUGetFullName;
        private NvAPI_GPU_GetTachReading nvapiGPUGetTachReading;
        private NvAPI_GPU_GetThermalSettings nvapiGPUGetThermalSettings;
        private NvAPI_Initialize nvapiInitialize;
        private nvapi_QueryInterface nvapiQueryInterface;

        public nvapiWrapper()
        {
            // An 8-byte IntPtr means a 64-bit process, which needs the 64-bit library.
            if (IntPtr.Size == 8) initNVAPI("nvapi64.dll");
            else initNVAPI("nvapi.dll");
        }

        /// <summary>
        /// Decodes up to maxLength bytes as a C string, stopping at the first zero byte: bytes
        /// 'G','T',0,'X' give "GT". With no zero in range, all maxLength bytes are decoded. offset
        /// + maxLength must stay within buffer.
        /// </summary>
        private string BytesToString(byte[] buffer, int offset, int maxLength)
        {
            int end = offset + maxLength;
            for (int i = offset; i < end; i++)
                if (buffer[i] == 0)
                    return Encoding.Default.GetString(buffer, offset, i - offset);
            return Encoding.Default.GetString(buffer, offset, maxLength);
        }

        public void Dispose()
        {
            if (lib != IntPtr.Zero) FreeLibrary(lib);
        }

        /// <summary>
        /// The caller's array length sets both the unmanaged buffer size (IntPtr size times length,
        /// so 512 bytes for 64 entries in a 64-bit process) and how many entries are copied back.
        /// gpuCount is passed straight through by ref. The caller's array is only overwritten when
        /// the status is NVAPI_OK.
        /// </summary>
        public NvAPI_Status EnumPhysicalGPUs(ref IntPtr[] nvGPUHandle, ref uint gpuCount)
        {
            NvAPI_Status ret = NvAPI_Status.NVAPI_NO_IMPLEMENTATION;
            if (nvapiEnumPhysicalGPUs != null)
            {
                //Marshal
                int tmp_nvGPUHandleSIZE = Marshal.SizeOf(nvGPUHandle[0]) * nvGPUHandle.Length;
                // Freed after the copy whatever status the native call returned.
                IntPtr tmpPTR_nvGPUHandle = Marshal.AllocCoTaskMem(tmp_nvGPUHandleSIZE);

                //Run query
                ret = nvapiEnumPhysicalGPUs(tmpPTR_nvGPUHandle, ref gpuCount);
                if (ret == NvAPI_Status.NVAPI_OK) Marshal.Copy(tmpPTR_nvGPUHandle, nvGPUHandle, 0, nvGPUHandle.Length);
                
                //Dispose buffer
                Marshal.FreeCoTaskMem(tmpPTR_nvGPUHandle);
            }
            return ret;
        }

        /// <summary>
        /// Looks up an export by name. A missing export gives a zero pointer and the method returns
        /// default(T), which is null for a delegate type. The cast goes through object because a
        /// generic T cannot be converted from Delegate directly.
        /// </summary>
        private T GetDelegateOfFunction<T>(IntPtr Lib, string Signature)
        {
            T ret = default(T);
            IntPtr ptr = GetProcAddress(Lib, Signature);
            if (ptr != IntPtr.Zero) ret = (T)(object)Marshal.GetDelegateForFunctionPointer(ptr, typeof(T));
            return ret;
        }

        /// <summary>
        /// Resolves NVAPI functions by numeric ID through nvapi_QueryInterface rather than by
        /// export name, so nvapiQueryInterface must already be non-null; initNVAPI calls this only
        /// after checking that. An ID that yields a zero pointer gives a null delegate.
        /// </summary>
        private T GetDelegateOfNvapiFunctionID<T>(NvAPI_Function FunctionID)
        {
            T ret = default(T);
            IntPtr ptr = nvapiQueryInterface((uint)FunctionID);
            if (ptr != IntPtr.Zero) ret = (T)(object)Marshal.GetDelegateForFunctionPointer(ptr, typeof(T));
            return ret;
        }

        public NvAPI_Status GPU_GetCurrentPCIEDownstreamWidth(IntPtr hPhysicalGpu, ref int Width)
        {
            NvAPI_Status ret = NvAPI_Status.NVAPI_NO_IMPLEMENTATION;
            if (nvapiGPUGetCurrentPCIEDownstreamWidth != null)
            {
                uint tmpWidth = 0;
                ret = nvapiGPUGetCurrentPCIEDownstreamWidth(hPhysicalGpu, ref tmpWidth);
                // Convert.ToInt32 throws OverflowException if the unsigned width exceeds
                // int.MaxValue; on any non-OK status Width is left unchanged.
                if (ret == NvAPI_Status.NVAPI_OK) Width = Convert.ToInt32(tmpWidth);
            }
            return ret;
        }

        public NvAPI_Status GPU_GetFullName(IntPtr hPhysicalGpu, ref string Name)
        {
            NvAPI_Status ret = NvAPI_Status.NVAPI_NO_IMPLEMENTATION;
            if (nvapiGPUGetFullName != null)
            {
                // Fixed 64-byte buffer for the name; BytesToString later cuts it at the first zero
                // byte.
                byte[] tmpName = new byte[64];
                //Marshal
                int tmpName_SIZE = Marshal.SizeOf(tmpName[0]) * tmpName.Length;
                IntPtr tmpPTR_Name = Marshal.AllocCoTaskMem(tmpName_SIZE);

                ret = nvapiGPUGetFullName(hPhysicalGpu, tmpPTR_Name);
                // The buffer is copied back and freed before the status is checked, so the
                // unmanaged memory is released on failure as well. Name changes only on NVAPI_OK.
                Marshal.Copy(tmpPTR_Name, tmpName, 0, tmpName.Length);
                Marshal.FreeCoTaskMem(tmpPTR_Name);
                if (ret == NvAPI_Status.NVAPI_OK) Name = BytesToString(tmpName, 0, 64);
            }
            return ret;
        }

        public NvAPI_Status GPU_GetTachReading(IntPtr hPhysicalGpu, ref int Value)
        {
            NvAPI_Status ret = NvAPI_Status.NVAPI_NO_IMPLEMENTATION;
            if (nvapiGPUGetTachReading != null)
            {
                uint tmpValue = 0;
                ret = nvapiGPUGetTachReading(hPhysicalGpu, ref tmpValue);
                // Value stays unchanged unless the call returns NVAPI_OK.
                if (ret == NvAPI_Status.NVAPI_OK) Value = Convert.ToInt32(tmpValue);
            }
            return ret;
        }

        public NvAPI_Status GPU_GetThermalSettings(IntPtr hPhysicalGpu, uint sensorIndex, ref NV_GPU_THERMAL_SETTINGS ThermalSettings)
        {
            NvAPI_Status ret = NvAPI_Status.NVAPI_NO_IMPLEMENTATION;
            if (nvapiGPUGetThermalSettings != null)
            {
                IntPtr tmpThermalSettings = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(NV_GPU_THERMAL_SETTINGS)));
                // The version must be set before the struct is copied to unmanaged memory, because
                // it carries the struct size and version (see NV_GPU_THERMAL_SETTINGS_VER) into
                // the native call.
                ThermalSettings.version = NVAPI_CONST.NV_GPU_THERMAL_SETTINGS_VER;
                Marshal.StructureToPtr(ThermalSettings, tmpThermalSettings, true);
                // The sensor index passed here is always NVAPI_THERMAL_TARGET_ALL, and the
                // sensorIndex argument is not used.
                ret = nvapiGPUGetThermalSettings(hPhysicalGpu, (uint)NV_THERMAL_TARGET.NVAPI_THERMAL_TARGET_ALL, tmpThermalSettings);
                // The caller's struct is replaced by the native result only on NVAPI_OK; otherwise
                // it keeps the version set above and its other fields as passed in.
                if (ret == NvAPI_Status.NVAPI_OK) ThermalSettings = (NV_GPU_THERMAL_SETTINGS)Marshal.PtrToStructure(tmpThermalSettings, typeof(NV_GPU_THERMAL_SETTINGS));
                Marshal.FreeCoTaskMem(tmpThermalSettings);
            }
            return ret;
        }

        /// <summary>
        /// Each step needs the one before: no library means no QueryInterface, and no
        /// QueryInterface means no Initialize. The five query functions are looked up only when
        /// Initialize returns NVAPI_OK. Failure at any step returns silently and leaves the
        /// remaining delegates null.
        /// </summary>
        private void initNVAPI(string libpath)
        {
            lib = LoadLibrary(libpath);
            if (lib != IntPtr.Zero)
            {
                nvapiQueryInterface = GetDelegateOfFunction<nvapi_QueryInterface>(lib, "nvapi_QueryInterface");
                if (nvapiQueryInterface != null)
                {
                    nvapiInitialize = GetDelegateOfNvapiFunctionID<NvAPI_Initialize>(NvAPI_Function.Initialize);
                    if (nvapiInitialize != null)
                    {
                        // Initialize runs once per wrapper instance, before any other NVAPI
                        // function is resolved or called.
                        if (nvapiInitialize() == NvAPI_Status.NVAPI_OK)
                        {
                            nvapiEnumPhysicalGPUs = GetDelegateOfNvapiFunctionID<NvAPI_EnumPhysicalGPUs>(NvAPI_Function.EnumPhysicalGPUs);
                            nvapiGPUGetFullName = GetDelegateOfNvapiFunctionID<NvAPI_GPU_GetFullName>(NvAPI_Function.GPU_GetFullName);
                            nvapiGPUGetThermalSettings = GetDelegateOfNvapiFunctionID<NvAPI_GPU_GetThermalSettings>(NvAPI_Function.GPU_GetThermalSettings);
                            nvapiGPUGetCurrentPCIEDownstreamWidth = GetDelegateOfNvapiFunctionID<NvAPI_GPU_GetCurrentPCIEDownstreamWidth>(NvAPI_Function.GPU_GetCurrentPCIEDownstreamWidth);
                            nvapiGPUGetTachReading = GetDelegateOfNvapiFunctionID<NvAPI_GPU_GetTachReading>(NvAPI_Function.GPU_GetTachReading);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// These delegate signatures must match the native prototypes exactly, and NVAPI's
        /// functions use cdecl. A wrong parameter type, order or calling convention corrupts the
        /// stack when the function is called.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate NvAPI_Status NvAPI_EnumPhysicalGPUs(IntPtr nvGPUHandle, ref uint pGpuCount);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate NvAPI_Status NvAPI_GPU_GetCurrentPCIEDownstreamWidth(IntPtr hPhysicalGpu, ref uint pWidth);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate NvAPI_Status NvAPI_GPU_GetFullName(IntPtr hPhysicalGpu, IntPtr szName);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate NvAPI_Status NvAPI_GPU_GetTachReading(IntPtr hPhysicalGpu, ref uint pValue);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate NvAPI_Status NvAPI_GPU_GetThermalSettings(IntPtr hPhysicalGpu, uint sensorIndex, IntPtr pThermalSettings);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate NvAPI_Status NvAPI_Initialize();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr nvapi_QueryInterface(uint ID);
    }
}
