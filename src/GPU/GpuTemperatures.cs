namespace GPU
{
    /// <summary>
    /// Temperatures of a GPU's sensors in C°.
    /// </summary>
    public class GpuTemperatures
    {
        /// <summary>
        /// The temperature of the GPU's core
        /// </summary>
        public int GpuTemperature;

        /// <summary>
        /// The temperature of the PCB of the GPU. Note that some GPUs do not have this generally.
        /// </summary>
        public int PcbTemperature;
    }
}
