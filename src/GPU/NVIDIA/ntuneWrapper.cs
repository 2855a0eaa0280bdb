/*
 * Loads a native helper library from the folder of the running assembly, choosing the 64-bit file
 * name when pointers are 8 bytes, and binds six named exports to delegates. Each public getter
 * calls its delegate only if it was bound and otherwise returns 0 or leaves its ref arguments
 * untouched, so a missing library or export reads as zero. The native return values are never
 * examined. Dispose releases the library handle.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

namespace GPU.NVIDIA
{
    public class ntuneWrapper
    {
        #region NVIDIA Methods
        private GetFBPercentageDll FBPercentageDll;
        private GetGpuArchInfoDll GpuArchInfoDll;
        private GetGpuCoolerLevelDll GpuCoolerLevelDll;
        private GetGpuCurrentClockDll GpuCurrentClockDll;
        private GetGpuPercentageDll GpuPercentageDll;
        private IntPtr nvsulib;
        private GetPhysicalFrameBufferSizeDll PhysicalFrameBufferSizeDll;
        /// <summary>
        /// True once LoadLibrary returned a handle; individual exports may still be absent, so
        /// getters can return 0 even when this is true.
        /// </summary>
        public bool NvsuLibAvailable
        {
            get
            {
                return (nvsulib != IntPtr.Zero);
            }
        }
        #endregion
        #region Kernel Methods
        [DllImport("kernel32.dll")]
        internal static extern int FreeLibrary(IntPtr hModule);
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procname);
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string dllname);
        #endregion
        public ntuneWrapper()
        {
            // A pointer size of 8 means a 64-bit process, which cannot load the 32-bit library
            // file.
            if (IntPtr.Size == 8)
            {
                initNVSULIB("nvsulib64.dll");
            }
            else
            {
                initNVSULIB("nvsulib.dll");
            }
        }
        /// <summary>
        /// Getters must not be called after this, since the bound delegates keep pointing into the
        /// released module.
        /// </summary>
        public void Dispose()
        {
            if (nvsulib != IntPtr.Zero)
            {
                FreeLibrary(nvsulib);
            }
        }
        public int GetArchInfo(int physicalGpuIndex)
        {
            int archInfo = 0;
            if (GpuArchInfoDll != null)
            {
                GpuArchInfoDll(physicalGpuIndex, ref archInfo);
            }
            return archInfo;
        }
        /// <summary>
        /// Returns default(T), which is null for delegate types, when the export is not found; the
        /// getters rely on that null to skip the call.
        /// </summary>
        private T GetDelegateOfFunction<T>(IntPtr Lib, string Signature)
        {
            T result = default(T);
            IntPtr procAddress = GetProcAddress(Lib, Signature);
            if (procAddress != IntPtr.Zero)
            {
                // The cast goes through object because a generic T cannot be converted straight
                // from Delegate.
                result = (T)((object)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(T)));
            }
            return result;
        }
        /// <summary>
        /// If the export is missing the ref arguments keep whatever the caller passed in, so
        /// callers should initialise them.
        /// </summary>
        public void GetGpuClocks(int physicalGpuIndex, ref int gpuClk, ref int memClk, ref int shaderClk)
        {
            if (GpuCurrentClockDll != null)
            {
                GpuCurrentClockDll(physicalGpuIndex, ref gpuClk, ref memClk, ref shaderClk);
            }
        }
        /// <summary>
        /// Only the current level is returned; the max and min values the native call writes are
        /// discarded.
        /// </summary>
        public int GetGpuCoolerLevel(int physicalGpuIndex)
        {
            int currentLevel = 0;
            int maxLevel = 0;
            int minLevel = 0;
            if (GpuCoolerLevelDll != null)
            {
                GpuCoolerLevelDll(physicalGpuIndex, ref currentLevel, ref maxLevel, ref minLevel);
            }
            return currentLevel;
        }
        /// <summary>
        /// The native call writes usage into its third argument; the second output is discarded.
        /// </summary>
        public int GetGpuUsage(int physicalGpuIndex)
        {
            int unknown = 0;
            int gpuLevel = 0;
            if (GpuPercentageDll != null)
            {
                GpuPercentageDll(physicalGpuIndex, ref unknown, ref gpuLevel);
            }
            return gpuLevel;
        }
        /// <summary>
        /// Result is in kilobytes, so 1048576 means 1 GiB; 0 means the export or library was
        /// unavailable.
        /// </summary>
        public int GetPhysicalMemSizeKB(int physicalGpuIndex)
        {
            int sizeKB = 0;
            if (PhysicalFrameBufferSizeDll != null)
            {
                PhysicalFrameBufferSizeDll(physicalGpuIndex, ref sizeKB);
            }
            return sizeKB;
        }
        public int GetPhysicalMemUsage(int physicalGpuIndex)
        {
            int unknown = 0;
            int frameBufferLevel = 0;
            if (FBPercentageDll != null)
            {
                FBPercentageDll(physicalGpuIndex, ref unknown, ref frameBufferLevel);
            }
            return frameBufferLevel;
        }
        private void initNVSULIB(string libpath)
        {
            // The path joins the assembly's directory with the file name, so the library must sit
            // beside the assembly; on failure the handle is zero and every delegate stays null.
            nvsulib = LoadLibrary(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\" + libpath);
            if (nvsulib != IntPtr.Zero)
            {
                // Each export is looked up by a name identical to its delegate type's name.
                GpuArchInfoDll = GetDelegateOfFunction<GetGpuArchInfoDll>(nvsulib, "GetGpuArchInfoDll");
                GpuPercentageDll = GetDelegateOfFunction<GetGpuPercentageDll>(nvsulib, "GetGpuPercentageDll");
                FBPercentageDll = GetDelegateOfFunction<GetFBPercentageDll>(nvsulib, "GetFBPercentageDll");
                GpuCoolerLevelDll = GetDelegateOfFunction<GetGpuCoolerLevelDll>(nvsulib, "GetGpuCoolerLevelDll");
                GpuCurrentClockDll = GetDelegateOfFunction<GetGpuCurrentClockDll>(nvsulib, "GetGpuCurrentClockDll");
                PhysicalFrameBufferSizeDll = GetDelegateOfFunction<GetPhysicalFrameBufferSizeDll>(nvsulib, "GetPhysicalFrameBufferSizeDll");
            }
        }

        private delegate IntPtr GetFBPercentageDll(int physicalGpuIndex, ref int unknown, ref int frameBufferLevel);
        private delegate IntPtr GetGpuArchInfoDll(int physicalGpuIndex, ref int archInfo);
        private delegate IntPtr GetGpuCoolerLevelDll(int physicalGpuIndex, ref int currentLevel, ref int maxLevel, ref int minLevel);
        private delegate IntPtr GetGpuCurrentClockDll(int physicalGpuIndex, ref int gpuClock, ref int memClock, ref int shaderClock);
        private delegate IntPtr GetGpuPercentageDll(int physicalGpuIndex, ref int unknown, ref int gpuLevel);
        private delegate IntPtr GetPhysicalFrameBufferSizeDll(int physicalGpuIndex, ref int sizeKB);
    }
}
