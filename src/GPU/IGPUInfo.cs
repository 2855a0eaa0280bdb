namespace GPU
{
    /// <summary>
    /// Provides a series of GPU information that is vendor agnostic.
    /// You should use this when you just need to know a GPU's temperature and usage. Note that if multiple GPUs are present, then
    /// you will need to use the physical GPU index.
    /// </summary>
    public interface IGPUInfo
    {
        /// <summary>
        /// Every physicalGpuIndex argument below refers to one of the GPUs counted here.
        /// </summary>
        int PhysicalGpuCount { get; }

        int GetGpuArchitectureInfo(int physicalGpuIndex);

        /// <summary>
        /// Number of bus lanes the GPU's link currently uses.
        /// </summary>
        int GetGpuBusLanes(int physicalGpuIndex);

        /// <summary>
        /// Outputs a GPU's clocks.
        /// </summary>
        /// <param name="physicalGpuIndex">Physical index of the GPU</param>
        GpuClocks GetGpuClocks(int physicalGpuIndex);
        
        /// <summary>
        /// Cooler level is the fan setting in percent, while GetGpuCoolerRPM is the rotation speed.
        /// They are separate readings and are not converted into each other.
        /// </summary>
        int GetGpuCoolerLevel(int physicalGpuIndex);

        int GetGpuCoolerRPM(int physicalGpuIndex);

        /// <summary>
        /// Gets a GPU's product name.
        /// </summary>
        string GetGpuName(int physicalGpuIndex);

        /// <summary>
        /// Gets the amount of physical memory a GPU has.
        /// </summary>
        int GetGpuPhysicalMemorySize(int physicalGpuIndex);

        /// <summary>
        /// Gets the utilization rate of physical memory on the GPU.
        /// </summary>
        int GetGpuPhysicalMemoryUsageLevel(int physicalGpuIndex);

        /// <summary>
        /// Outputs the temperature of the GPU's sensors in C°.
        /// </summary>
        /// <param name="physicalGpuIndex">Physical index of the GPU</param>
        GpuTemperatures GetGpuTemperatures(int physicalGpuIndex);

        /// <summary>
        /// Gets the percentage utilization level of the GPU.
        /// </summary>
        int GetGpuUsageLevel(int physicalGpuIndex);
    }
}
