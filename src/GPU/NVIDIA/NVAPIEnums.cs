/*
 * Enumerations for a native GPU interface: one names unsigned function identifiers, the other
 * names signed status codes returned by calls.
 */
namespace GPU.NVIDIA
{
    /// <summary>
    /// The uint base type is needed because several values, such as EnumPhysicalGPUs at 3853292063,
    /// exceed int.MaxValue and would not compile under an int enum.
    /// </summary>
    internal enum NvAPI_Function : uint
    {
        /// <summary>
        /// The values carry their whole meaning, so an entry must never be renumbered or reordered
        /// by value; members are not listed in numeric order.
        /// </summary>
        EnumPhysicalGPUs = 3853292063u,

        GPU_GetCurrentPCIEDownstreamWidth = 3494429617u,

        GPU_GetFullName = 3471740575u,

        GPU_GetTachReading = 1600160533u,

        GPU_GetThermalSettings = 3814984278u,

        Initialize = 22079528u,

        EnumNvidiaDisplayHandle = 2596131853u,

        GetPhysicalGPUsFromDisplay = 888116486u,

        GPU_GetAllClocks = 467050313u,

        GPU_GetPStates = 1625215725u,

        GPU_GetUsages = 412753887u,

        GPU_GetCoolerSettings = 3658748736u,

        GPU_GetMemoryInfo = 2001381762u,

        GetDisplayDriverVersion = 4182877393u,

        GetInterfaceVersionString = 17121189u,

    }

    /// <summary>
    /// NVAPI_OK is the only zero value and every other listed code is negative, so a check for
    /// success can compare against NVAPI_OK or test for a non-negative result.
    /// </summary>
    public enum NvAPI_Status : int
    {
        /// <summary>
        /// Codes are not contiguous; casting an int that matches no member yields an unnamed value,
        /// and ToString then prints the number rather than a name.
        /// </summary>
        NVAPI_API_NOT_INTIALIZED = -4,

        NVAPI_ARGUMENT_EXCEED_MAX_SIZE = -116,

        NVAPI_D3D10_1_LIBRARY_NOT_FOUND = -135,

        NVAPI_DATA_NOT_FOUND = -121,

        NVAPI_DEVICE_BUSY = -108,

        NVAPI_DEVICE_SWITCHING_NOT_ALLOWED = -117,

        NVAPI_END_ENUMERATION = -7,

        NVAPI_ERROR = -1,

        NVAPI_EXPECTED_ANALOG_DISPLAY = -122,

        NVAPI_EXPECTED_DIGITAL_FLAT_PANEL = -115,

        NVAPI_EXPECTED_DISPLAY_HANDLE = -102,

        NVAPI_EXPECTED_LOGICAL_GPU_HANDLE = -100,

        NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE = -101,

        NVAPI_EXPECTED_TV_DISPLAY = -111,

        NVAPI_EXPECTED_TV_DISPLAY_ON_DCONNECTOR = -112,

        NVAPI_EXPECTED_UNATTACHED_DISPLAY_HANDLE = -106,

        NVAPI_FILE_NOT_FOUND = -132,

        NVAPI_FUNCTION_NOT_FOUND = -136,

        NVAPI_HANDLE_INVALIDATED = -10,

        NVAPI_IMPLICIT_SET_GPU_TOPOLOGY_CHANGE_NOT_ALLOWED = -128,

        NVAPI_INCOMPATIBLE_STRUCT_VERSION = -9,

        NVAPI_INSTRUMENTATION_DISABLED = -13,

        NVAPI_INVALID_ARGUMENT = -5,

        NVAPI_INVALID_CALL = -134,

        NVAPI_INVALID_COMBINATION = -103,

        NVAPI_INVALID_HANDLE = -8,

        NVAPI_INVALID_HYBRID_MODE = -125,

        NVAPI_INVALID_PERF_LEVEL = -107,

        NVAPI_LIBRARY_NOT_FOUND = -2,

        NVAPI_MIXED_TARGET_TYPES = -126,

        NVAPI_NO_ACTIVE_SLI_TOPOLOGY = -113,

        NVAPI_NO_GL_EXPERT = -12,

        NVAPI_NO_IMPLEMENTATION = -3,

        NVAPI_NO_VIDLINK = -123,

        NVAPI_NOT_SUPPORTED = -104,

        NVAPI_NV_PERSIST_FILE_NOT_FOUND = -109,

        NVAPI_NVIDIA_DEVICE_NOT_FOUND = -6,

        /// <summary>
        /// Written in hex but equal to 0, the success code that callers compare against.
        /// </summary>
        NVAPI_OK = 0x0,

        NVAPI_OPENGL_CONTEXT_NOT_CURRENT = -11,

        NVAPI_OUT_OF_MEMORY = -130,

        NVAPI_PERSIST_DATA_NOT_FOUND = -110,

        NVAPI_PORTID_NOT_FOUND = -105,

        NVAPI_REQUEST_USER_TO_CLOSE_NON_MIGRATABLE_APPS = -129,

        NVAPI_REQUIRES_REBOOT = -124,

        NVAPI_SLI_RENDERING_MODE_NOTALLOWED = -114,

        NVAPI_SYSWOW64_NOT_SUPPORTED = -127,

        NVAPI_TESTING_CLOCKS_NOT_SUPPORTED = -118,

        NVAPI_TIMEOUT_RECONFIGURING_GPU_TOPO = -120,

        NVAPI_TOO_MANY_UNIQUE_STATE_OBJECTS = -133,

        NVAPI_UNKNOWN_UNDERSCAN_CONFIG = -119,

        NVAPI_WAS_STILL_DRAWING = -131,
    }
}
