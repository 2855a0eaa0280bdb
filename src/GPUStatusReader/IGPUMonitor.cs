using System;
using System.Runtime.InteropServices;

namespace GPUStatusReader
{
    /// <summary>
    /// These enumerations describe the two video vendors supported by GPUStatusReader - AMD (ATI) and NVIDIA.
    /// </summary>
    public enum GPUVendor
    {
        /// <summary>
        /// GetGpuVendor hands these values to COM clients as a plain int. Clients compare the
        /// number against 0 and 1, so renumbering or reordering either member silently changes what
        /// every existing client reads. Since the interface is IDispatch, clients bind by name at
        /// runtime and never see this enum's type, only the number.
        /// </summary>
        ATI = 0, //Represents an AMD graphics device
        /// <summary>
        /// Any new vendor needs a new value beyond the existing ones. 0 and 1 must keep their
        /// current meaning, because clients built against them cannot detect a change. The
        /// interface notes that some methods give meaningless results for ATI devices, so clients
        /// use this value to decide which readings to trust.
        /// </summary>
        NVIDIA = 1 //Represents an NVIDIA graphics device
    }

    /// <summary>
    /// This is the primary COM interface of GPUStatusReader. It provides all the necessary methods for accessing GPU information.
    /// The differences in how the underlying APIs of ATI and NVIDIA handle physical devices are abstracted out, so that end users
    /// do not have to worry about them.
    /// 
    /// This interface is unfortunate by the way it references physical GPUs, so it's best to use the specific ATI and NVIDIA
    /// interfaces when available, in the interest of accuracy and optimization.
    /// </summary>
    [Guid("97D17A04-4438-4C8E-BAC7-BC21B8B9E999")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IGPUMonitor
    {
        /// <summary>
        /// This method exists solely for debugging purposes. It dumps all GPU info so you can see them
        /// in a console or the Visual Studio output window.
        /// </summary>
        void Dump();

        /// <summary>
        /// Obtains the architecture type of an NVIDIA physical GPU. Unfortunately, this method is useless
        /// for ATI GPUs as the underlying hardware interface does not seem to care or know.
        /// </summary>
        int GetGpuArchitectureInfo(int physicalGpuIndex);

        /// <summary>
        /// Obtain the vendor corporation backing the physical graphics device.
        /// </summary>
        int GetGpuVendor(int physicalGpuIndex);

        /// <summary>
        /// Obtains the amount of physical graphics devices in the system.
        /// </summary>
        int PhysicalGpuCount { get; }

        /// <summary>
        /// Obtains the name of a physical GPU.
        /// </summary>
        string GetGpuName(int physicalGpuIndex);

        /// <summary>
        /// Obtains the amount of bus lanes a GPU has. This method is only guaranteed to work on NVIDIA GPUs, ATI
        /// GPUs can randomly report invalid numbers.
        /// </summary>
        int GetGpuBusLanes(int physicalGpuIndex);

        /// <summary>
        /// Obtains the temperature of the GPU core in C°.
        /// </summary>
        int GetGpuCoreTemperature(int physicalGpuIndex);

        /// <summary>
        /// Obtains the temperature of the backside of the GPU's PCB.
        /// </summary>
        int GetGpuAmbientTemperature(int physicalGpuIndex);

        /// <summary>
        /// Obtains the rotation speed of a GPU's cooler in RPM. Unfortunately, this method is useless for ATI GPUs
        /// as the underlying APIs are different.
        /// </summary>
        int GetGpuCoolerRPM(int physicalGpuIndex);

        /// <summary>
        /// Obtains the level in percents to which a GPU's cooler speed is set to. Unfortunately, this method 
        /// is useless for ATI GPUs as the underlying APIs are different.
        /// </summary>
        int GetGpuCoolerLevel(int physicalGpuIndex);

        /// <summary>
        /// Obtains the utilization rate of the physical GPU, in percents.
        /// </summary>
        int GetGpuUsageLevel(int physicalGpuIndex);

        /// <summary>
        /// Obtains the clock speed of the GPU core in MHz.
        /// </summary>
        int GetGpuCoreClock(int physicalGpuIndex);

        /// <summary>
        /// Obtains the shader clock speed of the GPU in MHz.
        /// </summary>
        int GetGpuShaderClock(int physicalGpuIndex);

        /// <summary>
        /// Obtains the physical memory clock speed in MHz.
        /// </summary>
        int GetGpuPhysicalMemoryClock(int physicalGpuIndex);

        /// <summary>
        /// Obtains the utilization rate of physical memory of a GPU, in percents.
        /// </summary>
        int GetGpuPhysicalMemoryUsageLevel(int physicalGpuIndex);

        /// <summary>
        /// Obtains the amount of physical memory a physical GPU has, in KBs.
        /// </summary>
        int GetGpuPhysicalMemorySize(int physicalGpuIndex);
    }
}
