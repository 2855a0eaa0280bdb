/*
 * Builds a GPU monitor, prints the card count and one block of readings per card index, then has
 * the monitor write its own dump. Every reading goes through IGPUMonitor by a zero-based index.
 */
using System;
using GPUStatusReader;

namespace Example
{
    /// <summary>
    /// Does the desktop gadget's part: creates GPUMonitor, holds it as IGPUMonitor, reads every
    /// card through it and writes the report.
    /// </summary>
    class Program
    {
        static void Main()
        {
            IGPUMonitor monitor = new GPUMonitor();
            Console.WriteLine("PhysicalGpuCount:               {0}", monitor.PhysicalGpuCount);
            // Indexes run from 0 to PhysicalGpuCount - 1. With no cards, only the count line is
            // printed before the dump.
            for (int i = 0; i < monitor.PhysicalGpuCount; i++)
            {
                Console.WriteLine("-----------------------------------------------");
                // The vendor is a number: the tests expect 1 for NVIDIA cards and 0 for ATI and
                // AMD ones.
                Console.WriteLine("GetGpuVendor({0}):                {1}", i, monitor.GetGpuVendor(i));
                Console.WriteLine("GetGpuName:                     {0}", monitor.GetGpuName(i));
                Console.WriteLine("GetGpuArchitectureInfo:         {0}", monitor.GetGpuArchitectureInfo(i));
                Console.WriteLine("GetGpuCoreTemperature:          {0}", monitor.GetGpuCoreTemperature(i));
                Console.WriteLine("GetGpuAmbientTemperature:       {0}", monitor.GetGpuAmbientTemperature(i));
                Console.WriteLine("GetGpuCoreClock:                {0}", monitor.GetGpuCoreClock(i));
                Console.WriteLine("GetGpuPhysicalMemoryClock:      {0}", monitor.GetGpuPhysicalMemoryClock(i));
                Console.WriteLine("GetGpuShaderClock:              {0}", monitor.GetGpuShaderClock(i));
                Console.WriteLine("GetGpuUsageLevel:               {0}", monitor.GetGpuUsageLevel(i));
                Console.WriteLine("GetGpuCoolerLevel:              {0}", monitor.GetGpuCoolerLevel(i));
                Console.WriteLine("GetGpuCoolerRPM:                {0}", monitor.GetGpuCoolerRPM(i));
                Console.WriteLine("GetGpuPhysicalMemorySize:       {0}", monitor.GetGpuPhysicalMemorySize(i));
                Console.WriteLine("GetGpuPhysicalMemoryUsageLevel: {0}", monitor.GetGpuPhysicalMemoryUsageLevel(i));
                Console.WriteLine("GetGpuBusLanes:                 {0}", monitor.GetGpuBusLanes(i));
            }
            // The report goes to GPU Dump.txt on the desktop, not to the console.
            monitor.Dump();
        }
    }
}
