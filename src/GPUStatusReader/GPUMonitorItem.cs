/*
 * Wraps one card of an IGPUInfo source, chosen by InternalCardIndex, and caches its clocks and
 * temperatures, re-reading each at most once per 800 ms on its own timer.
 */
using System;
using GPU;

namespace GPUStatusReader
{
    public class GPUMonitorItem
    {
        private GpuClocks clocks = new GpuClocks();
        private DateTime lastClockUpdate = DateTime.MinValue;
        private DateTime lastTempUpdate = DateTime.MinValue;
        private GpuTemperatures temps = new GpuTemperatures();
        public IGPUInfo GPUInfo;
        public int InternalCardIndex;
        public GpuClocks Clocks
        {
            get
            {
                // Both timers start at MinValue, so the first read always queries GPUInfo, which
                // must be set by then.
                if (DateTime.Now - lastClockUpdate > TimeSpan.FromMilliseconds(800))
                {
                    clocks = GPUInfo.GetGpuClocks(InternalCardIndex);
                    lastClockUpdate = DateTime.Now;
                }
                return clocks;
            }
        }
        public GpuTemperatures Temperatures
        {
            get
            {
                if (DateTime.Now - lastTempUpdate > TimeSpan.FromMilliseconds(800))
                {
                    temps = GPUInfo.GetGpuTemperatures(InternalCardIndex);
                    lastTempUpdate = DateTime.Now;
                }
                return temps;
            }
        }
        public GPUVendor Vendor;
    }
}
