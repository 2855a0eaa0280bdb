/*
 * Collects NVIDIA and ATI GPUs behind one COM-visible monitor and answers per-GPU queries by a
 * single public index. The constructor first reads driver versions from WMI, then builds items, a
 * list that maps each public index to a vendor wrapper and that wrapper's own card index, with
 * NVIDIA cards first. An exception in either step is kept as text rather than thrown. Each getter
 * checks the index against items.Count and either forwards to the wrapper or returns 0 or an empty
 * string. Dump writes a text report of the environment, the driver details, every GPU's readings
 * and any stored start-up exception to the desktop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using GPU;
using GPU.ATI;
using GPU.NVIDIA;

namespace GPUStatusReader
{
    /// <summary>
    /// The fixed GUID and ClassInterfaceType.None mean COM clients reach this class only through
    /// IGPUMonitor, under a stable class ID.
    /// </summary>
    [Guid("97D17A04-4438-4C8E-BAC7-BC21B8B9E999")]
    [ClassInterface(ClassInterfaceType.None)]
    public class GPUMonitor : IGPUMonitor, IDisposable
    {
        /// <summary>
        /// Shared by every item of its vendor: items hold these same instances rather than one
        /// wrapper per card.
        /// </summary>
        private AtiGpuInfo ati = null;
        private NvidiaGpuInfo nvi = null;
        /// <summary>
        /// Text of any exception thrown during start-up, built by RecurseException; empty when
        /// start-up succeeded. Dump appends it to the report.
        /// </summary>
        private string initException = "";
        /// <summary>
        /// Driver versions read from WMI. They only decide which vendor sections Dump prints, and
        /// they stay empty if no controller matches or WMI fails.
        /// </summary>
        private string atiDriver = "";
        private string nvidiaDriver = "";

        /// <summary>
        /// A GPU's position in this list is the public index used by every getter.
        /// </summary>
        private List<GPUMonitorItem> items = new List<GPUMonitorItem>();

        public GPUMonitor()
        {
            InitLib();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Everything from the header to the last GPU block runs inside one try. An exception stops
        /// the report at that point and appends the exception chain instead; the trailer and
        /// initException are still written. Writing the file is outside the try, so its errors
        /// reach the caller, and the file on the desktop is overwritten each time.
        /// </summary>
        public void Dump()
        {
            GpuClocks Clocks;
            GpuTemperatures Temperatures;
            StringBuilder dump = new StringBuilder();
            try
            {
                dump.AppendLine("########## GPU DUMP - Gadget Dump ##########");
                dump.AppendLine("-----------------------------------------------");
                dump.AppendLine(string.Format("OS Version:       {0}", GetOSVersionWMI()));
                dump.AppendLine(string.Format("RuntimeVersion:   {0}", Assembly.GetExecutingAssembly().ImageRuntimeVersion));
                dump.AppendLine("-----------------------------------------------");
                dump.AppendLine(string.Format("ReaderBuild:      {0}", IntPtr.Size == 8 ? "x64" : "x86"));
                dump.AppendLine(string.Format("ReaderVersion:    {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString()));
                // Prints only the name of the folder holding this assembly, prefixed with a
                // backslash.
                dump.AppendLine(string.Format("ReaderDirectory:  \\{0}", new DirectoryInfo(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName).Name));
                if (atiDriver != "")
                {
                    dump.AppendLine("-----------------------------------------------");
                    dump.AppendLine(string.Format("ATI Driver:       {0}", atiDriver));
                    // In a 32-bit process where atiadlxx.dll is missing from the system folder,
                    // the check switches to atiadlxy.dll; in every other case it checks
                    // atiadlxx.dll.
                    dump.AppendLine(string.Format("ATIADL Available: {0}", File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\" + (IntPtr.Size == 4 && !File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\atiadlxx.dll") ? "atiadlxy.dll" : "atiadlxx.dll"))));
                }
                if (nvidiaDriver != "")
                {
                    dump.AppendLine("-----------------------------------------------");
                    dump.AppendLine(string.Format("NVIDIA Driver:    {0}", nvidiaDriver));
                    dump.AppendLine(string.Format("NVAPI Available:  {0}", File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\" + (IntPtr.Size == 8 ? "nvapi64.dll" : "nvapi.dll"))));
                    // Unlike the NVAPI check, the ntune library is looked for beside this assembly
                    // rather than in the system folder.
                    dump.AppendLine(string.Format("NTUNE Available:  {0}", File.Exists(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\" + (IntPtr.Size == 8 ? "nvsulib64.dll" : "nvsulib.dll"))));
                }
                foreach (GPUMonitorItem item in items)
                {
                    // Clocks and temperatures are queried live here through the wrapper.
                    // GetGpuCoreClock and the similar getters read the item's Clocks and
                    // Temperatures members instead.
                    Clocks = item.GPUInfo.GetGpuClocks(item.InternalCardIndex);
                    Temperatures = item.GPUInfo.GetGpuTemperatures(item.InternalCardIndex);
                    dump.AppendLine("-----------------------------------------------");
                    dump.AppendLine(string.Format("Internal Index:   {0}", item.InternalCardIndex));
                    dump.AppendLine(string.Format("Internal Info:    {0}", item.GPUInfo.GetGpuArchitectureInfo(item.InternalCardIndex)));
                    dump.AppendLine(string.Format("Vendor:           {0}", item.Vendor));
                    dump.AppendLine(string.Format("Name:             {0}", item.GPUInfo.GetGpuName(item.InternalCardIndex)));
                    // Clock values are divided by 1000 and rounded, so 1530000 prints as 1530MHz.
                    dump.AppendLine(string.Format("GPU Clock:        {0}MHz", (int)Math.Round(Clocks.GpuClock / 1000f)));
                    dump.AppendLine(string.Format("MEM Clock:        {0}MHz", (int)Math.Round(Clocks.MemoryClock / 1000f)));
                    dump.AppendLine(string.Format("Shader Clock:     {0}MHz", (int)Math.Round(Clocks.ShaderClock / 1000f)));
                    dump.AppendLine(string.Format("GPU Temp:         {0}°C", Temperatures.GpuTemperature));
                    dump.AppendLine(string.Format("PCB Temp:         {0}°C", Temperatures.PcbTemperature));
                    dump.AppendLine(string.Format("Usage:            {0}%", item.GPUInfo.GetGpuUsageLevel(item.InternalCardIndex)));
                    dump.AppendLine(string.Format("FanLevel:         {0}%", item.GPUInfo.GetGpuCoolerLevel(item.InternalCardIndex)));
                    dump.AppendLine(string.Format("FanRPM:           {0}rpm", item.GPUInfo.GetGpuCoolerRPM(item.InternalCardIndex)));
                    dump.AppendLine(string.Format("PCIe:             x{0}", item.GPUInfo.GetGpuBusLanes(item.InternalCardIndex)));
                    // Size is divided by 1024 to print megabytes, and the used amount is size
                    // times the usage percentage. With a size of 1048576 and 25% usage, that is
                    // 1048576 / 100 * 25 / 1024 = 256MB of 1024MB. Size and usage are each queried
                    // more than once for this line.
                    dump.AppendLine(string.Format("MemUsage:         {0}% ( {1}MB / {2}MB )", item.GPUInfo.GetGpuPhysicalMemoryUsageLevel(item.InternalCardIndex), (int)Math.Round(item.GPUInfo.GetGpuPhysicalMemorySize(item.InternalCardIndex) / 100f * item.GPUInfo.GetGpuPhysicalMemoryUsageLevel(item.InternalCardIndex) / 1024f), (int)Math.Round(item.GPUInfo.GetGpuPhysicalMemorySize(item.InternalCardIndex) / 1024f)));
                }
            }
            catch (Exception ex)
            {
                dump.AppendLine(RecurseException(ex));
            }
            if (!initException.Equals(""))
                dump.AppendLine(initException);
            dump.AppendLine("-----------------------------------------------");
            dump.AppendLine("###############################################");
            File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\GPU Dump.txt", dump.ToString());
        }

        /// <summary>
        /// Returns the board (PCB) reading from the item's Temperatures, and 0 when the index is
        /// past the last item.
        /// </summary>
        public int GetGpuAmbientTemperature(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].Temperatures.PcbTemperature;
            return 0;
        }

        public int GetGpuArchitectureInfo(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].GPUInfo.GetGpuArchitectureInfo(items[physicalGpuIndex].InternalCardIndex);
            return 0;
        }

        public int GetGpuBusLanes(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].GPUInfo.GetGpuBusLanes(items[physicalGpuIndex].InternalCardIndex);
            return 0;
        }

        public int GetGpuCoolerLevel(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].GPUInfo.GetGpuCoolerLevel(items[physicalGpuIndex].InternalCardIndex);
            return 0;
        }

        public int GetGpuCoolerRPM(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].GPUInfo.GetGpuCoolerRPM(items[physicalGpuIndex].InternalCardIndex);
            return 0;
        }

        /// <summary>
        /// Reads the item's Clocks member rather than calling GetGpuClocks on the wrapper; the
        /// memory and shader clock getters do the same.
        /// </summary>
        public int GetGpuCoreClock(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].Clocks.GpuClock;
            return 0;
        }

        public int GetGpuCoreTemperature(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].Temperatures.GpuTemperature;
            return 0;
        }

        public string GetGpuName(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].GPUInfo.GetGpuName(items[physicalGpuIndex].InternalCardIndex);
            return "";
        }

        public int GetGpuPhysicalMemoryClock(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].Clocks.MemoryClock;
            return 0;
        }

        public int GetGpuPhysicalMemorySize(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].GPUInfo.GetGpuPhysicalMemorySize(items[physicalGpuIndex].InternalCardIndex);
            return 0;
        }

        public int GetGpuPhysicalMemoryUsageLevel(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].GPUInfo.GetGpuPhysicalMemoryUsageLevel(items[physicalGpuIndex].InternalCardIndex);
            return 0;
        }

        public int GetGpuShaderClock(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].Clocks.ShaderClock;
            return 0;
        }

        public int GetGpuUsageLevel(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return items[physicalGpuIndex].GPUInfo.GetGpuUsageLevel(items[physicalGpuIndex].InternalCardIndex);
            return 0;
        }

        /// <summary>
        /// Returns the GPUVendor enum value as an int, so COM callers get a plain number.
        /// </summary>
        public int GetGpuVendor(int physicalGpuIndex)
        {
            if (physicalGpuIndex < items.Count)
                return (int)items[physicalGpuIndex].Vendor;
            return 0;
        }

        /// <summary>
        /// Reads only the first Win32_OperatingSystem instance and joins its caption, an optional
        /// service pack and the architecture. For example, caption "X", service pack 1 and
        /// architecture "64-bit" give "X SP1 64-bit". Any failure in the query returns the empty
        /// string.
        /// </summary>
        private string GetOSVersionWMI()
        {
            ManagementScope scope;
            ObjectQuery query;
            string spstring;
            string architecture;
            string OSVersionText = "";
            try
            {
                scope = new ManagementScope("\\\\" + "." + "\\root\\CIMV2");
                query = new ObjectQuery("Select * from Win32_OperatingSystem ");
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                using ManagementObjectCollection operatingSystems = searcher.Get();
                foreach (ManagementObject item in operatingSystems)
                {
                    // The SP suffix appears only for a service pack major version above 0.
                    spstring = (ushort)item["ServicePackMajorVersion"] > 0 ? " SP" + item["ServicePackMajorVersion"].ToString() : "";
                    architecture = "";
                    // OSArchitecture is read in its own try, so failing to read it leaves
                    // architecture empty without losing the caption and service pack.
                    try
                    {
                        architecture = (string)item["OSArchitecture"];
                    }
                    catch { }
                    // The trailing Trim drops the extra space added before an empty architecture.
                    OSVersionText = string.Format("{0}{1}{2}", ((string)item["Caption"]).Trim(), spstring, " " + architecture).Trim();
                    break; //dirty
                }
            }
            catch
            {
            }
            return OSVersionText;
        }

        /// <summary>
        /// items is replaced with a new list before the wrappers are created, so if either
        /// wrapper's constructor throws, the list is left empty. NVIDIA cards are added first, then
        /// ATI, each numbered from 0 within its vendor: with two NVIDIA cards and one ATI card,
        /// public index 2 is ATI card 0.
        /// </summary>
        private void initItems()
        {
            items = new List<GPUMonitorItem>();
            nvi = new NvidiaGpuInfo();
            ati = new AtiGpuInfo();
            for (int i = 0; i < nvi.PhysicalGpuCount; i++)
            {
                GPUMonitorItem item = new GPUMonitorItem();
                item.Vendor = GPUVendor.NVIDIA;
                item.InternalCardIndex = i;
                item.GPUInfo = nvi;
                items.Add(item);
            }
            for (int i = 0; i < ati.PhysicalGpuCount; i++)
            {
                GPUMonitorItem item = new GPUMonitorItem();
                item.Vendor = GPUVendor.ATI;
                item.InternalCardIndex = i;
                item.GPUInfo = ati;
                items.Add(item);
            }
        }

        /// <summary>
        /// Driver versions are read before items are built. An exception from either step is
        /// flattened into initException instead of escaping the constructor.
        /// </summary>
        private void InitLib()
        {
            try
            {
                UpdateDriverversionWMI();
                initItems();
            }
            catch (Exception ex)
            {
                initException = this.RecurseException(ex);
            }
        }
        
        /// <summary>
        /// Formats the message, exception type and stack trace, then recurses into InnerException,
        /// so the chain is listed outermost first.
        /// </summary>
        private string RecurseException(Exception ex)
        {
            string tex = string.Format("\r\n{0} ({1}) -> \r\n{2}\r\n", ex.Message, ex.GetType(), ex.StackTrace);
            if (ex.InnerException != null)
            {
                tex += RecurseException(ex.InnerException);
            }
            return tex;
        }

        /// <summary>
        /// Goes through every Win32_VideoController and matches names by upper-cased prefix. When
        /// several controllers match the same vendor, the last one's version is kept, and names
        /// starting with ATI or AMD both set atiDriver. Any WMI error is swallowed, leaving the
        /// strings as they were.
        /// </summary>
        private void UpdateDriverversionWMI()
        {
            try
            {
                ManagementScope scope = new ManagementScope("\\\\" + "." + "\\root\\CIMV2");
                ObjectQuery query = new ObjectQuery("Select Name, DriverVersion from Win32_VideoController ");
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                using ManagementObjectCollection videoControllers = searcher.Get();
                foreach (ManagementObject item in videoControllers)
                {
                    if (((string)item["Name"]).ToUpper().StartsWith("NVIDIA")) nvidiaDriver = ((string)item["DriverVersion"]).Trim();
                    if (((string)item["Name"]).ToUpper().StartsWith("ATI")) atiDriver = ((string)item["DriverVersion"]).Trim();
                    if (((string)item["Name"]).ToUpper().StartsWith("AMD")) atiDriver = ((string)item["DriverVersion"]).Trim();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Counts NVIDIA and ATI cards together, as built by initItems.
        /// </summary>
        public int PhysicalGpuCount { get { return items.Count; } }
    }
}
