using System;
using System.Runtime.InteropServices;

namespace GPU.ATI
{
    /// <summary>
    /// One adapter record as ADL_Adapter_AdapterInfo_Get writes it. Fields follow the native
    /// AdapterInfo layout in order.
    /// </summary>
    struct ADLAdapterInfo
    {
        #region Fields

        internal int Size;
        internal int AdapterIndex;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        internal string UDID;

        internal int BusNumber;
        internal int DeviceNumber;
        internal int FunctionNumber;
        internal int VendorID;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        internal string AdapterName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        internal string DisplayName;

        internal int Present;
        internal int Exist;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        internal string DriverPath;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        internal string DriverPathExt;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        internal string PNPString;

        internal int OSDisplayIndex;

        #endregion Fields
    }

    /// <summary>
    /// Dummy class to satisfy internal structure definition.
    /// </summary>
    struct ADLAdapterInfoArray
    {
        /// <summary>
        /// SizeConst fixes the marshalled array at 40 entries, so the struct has one fixed native
        /// size. With fewer adapters, the trailing entries stay unused.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ADL.ADL_MAX_ADAPTERS)]
        internal ADLAdapterInfo[] ADLAdapterInfo;
    }

    /// <summary>
    /// Fields are marshalled in declaration order, so order and types must match the native ADL
    /// layout exactly. Reordering them shifts every later field.
    /// </summary>
    struct ADLDisplayID
    {
        internal int DisplayLogicalIndex;
        internal int DisplayPhysicalIndex;
        internal int DisplayLogicalAdapterIndex;
        internal int DisplayPhysicalAdapterIndex;
    }

    struct ADLDisplayInfo
    {
        #region Fields

        internal ADLDisplayID DisplayID;
        internal int DisplayControllerIndex;

        /// <summary>
        /// ByValTStr embeds a fixed 256-character buffer inline. The managed string ends at the
        /// first null in that buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        internal string DisplayName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        internal string DisplayManufacturerName;

        internal int DisplayType;
        internal int DisplayOutputType;
        internal int DisplayConnector;
        internal int DisplayInfoMask;
        internal int DisplayInfoValue;

        #endregion Fields
    }

    /// <summary>
    /// ADLFanSpeedInfo
    /// </summary>
    struct ADLFanSpeedInfo
    {
        /// <summary>
        /// must be set to sizeof( ADLFanSpeedInfo )
        /// </summary>
        public int iSize;

        /// <summary>
        /// ADL_DL_FANCTRL_SUPPORTS_PERCENT_READ, ADL_DL_FANCTRL_SUPPORTS_PERCENT_WRITE,
        /// ADL_DL_FANCTRL_SUPPORTS_RPM_READ, ADL_DL_FANCTRL_SUPPORTS_RPM_WRITE
        /// </summary>
        public int iFlags;

        /// <summary>
        /// min. fan speed in percent
        /// </summary>
        public int iMinPercent;

        /// <summary>
        /// max. fan speed in percent
        /// </summary>
        public int iMaxPercent;

        /// <summary>
        /// min. fan speed in rpm
        /// </summary>
        public int iMinRPM;

        /// <summary>
        /// max. fan speed in rpm
        /// </summary>
        public int iMaxRPM;
    }

    /// <summary>
    /// ADLFanSpeedValue
    /// </summary>
    struct ADLFanSpeedValue
    {
        /// <summary>
        /// must be set = sizeof( ADLFanSpeedValue )
        /// </summary>
        public int iSize;

        /// <summary>
        /// ADL_DL_FANCTRL_SPEED_TYPE_PERCENT or ADL_DL_FANCTRL_SPEED_TYPE_RPM
        /// </summary>
        public int iSpeedType;

        /// <summary>
        /// fan speed value
        /// </summary>
        public int iFanSpeed;

        /// <summary>
        /// only valid if iSpeedType is ADL_DL_FANCTRL_SPEED_TYPE_RPM
        /// </summary>
        public int iFlags;
    }

    /// <summary>
    /// ADLPMActivity structure is used to capture asic activity. GPU must supports Overdrive to make this API work
    /// </summary>
    struct ADLPMActivity
    {
        /// <summary>
        /// Must be set to the size of the structure
        /// </summary>
        public int iSize;

        /// <summary>
        /// Current Engine (GPU) clock in MHz
        /// </summary>
        public int iEngineClock;

        /// <summary>
        /// Current Memory clock in MHz
        /// </summary>
        public int iMemoryClock;

        /// <summary>
        /// Current Core voltage in mV
        /// </summary>
        public int iVddc;

        /// <summary>
        /// GPU Usage in %
        /// </summary>
        public int iActivityPercent;

        /// <summary>
        /// Current Performance Level
        /// </summary>
        public int iCurrentPerformanceLevel;

        /// <summary>
        /// Current PCIE Bus speed
        /// </summary>
        public int iCurrentBusSpeed;

        /// <summary>
        /// Current PCIE Bus # of lanes
        /// </summary>
        public int iCurrentBusLanes;

        /// <summary>
        /// Maximum PCIE Bus number of lanes
        /// </summary>
        public int iMaximumBusLanes;

        /// <summary>
        /// Reserved for future use
        /// </summary>
        public int iReserved;
    }

    /// <summary>
    /// ADLTemperature structure is used to get Temperature from specified thermal controlller.
    /// </summary>
    struct ADLTemperature
    {
        /// <summary>
        /// Size of the structure
        /// </summary>
        public int iSize;

        /// <summary>
        /// Temperature in millidegree celcius.
        /// </summary>
        public int iTemperature;
    }

    /// <summary>
    /// Each ADL function returns an int status, where zero means success. Output values are only
    /// meaningful after a zero result.
    /// </summary>
    delegate int ADL_Adapter_Active_Get(int adapterIndex, ref int status);

    /// <summary>
    /// info must point to a buffer of inputSize bytes. It must be large enough for the adapter
    /// count from ADL_Adapter_NumberOfAdapters_Get times the ADLAdapterInfo record size.
    /// </summary>
    delegate int ADL_Adapter_AdapterInfo_Get(IntPtr info, int inputSize);

    delegate int ADL_Adapter_NumberOfAdapters_Get(ref int numAdapters);

    /// <summary>
    /// ADL obtains the memory behind displayInfoArray through the ADL_Main_Memory_Alloc callback.
    /// It holds numDisplays ADLDisplayInfo records.
    /// </summary>
    delegate int ADL_Display_DisplayInfo_Get(int adapterIndex, ref int numDisplays, out IntPtr displayInfoArray, int forceDetect);

    /// <summary>
    /// The callback delegate must be kept referenced for as long as ADL may call it. Otherwise the
    /// garbage collector can collect it and ADL calls into freed code.
    /// </summary>
    delegate int ADL_Main_Control_Create(ADL_Main_Memory_Alloc callback, int enumConnectedAdapters);

    delegate int ADL_Main_Control_Destroy();

    delegate IntPtr ADL_Main_Memory_Alloc(int size);

    delegate int ADL_Overdrive5_CurrentActivity_Get(int adapterIndex, out ADLPMActivity lpActivity);

    delegate int ADL_Overdrive5_FanSpeedInfo_Get(int adapterIndex, int iThermalControllerIndex, out ADLFanSpeedInfo lpFanSpeedInfo);

    /// <summary>
    /// Passed by ref so that iSize and iSpeedType can be set before the call. ADL reads iSpeedType
    /// to choose whether iFanSpeed is percent or RPM.
    /// </summary>
    delegate int ADL_Overdrive5_FanSpeed_Get(int adapterIndex, int iThermalControllerIndex, ref ADLFanSpeedValue lpFanSpeedValue);

    /// <summary>
    /// iTemperature comes back in millidegrees, so 65000 means 65 °C and must be divided by 1000.
    /// </summary>
    delegate int ADL_Overdrive5_Temperature_Get(int adapterIndex, int iThermalControllerIndex, out ADLTemperature lpTemperature);
}
