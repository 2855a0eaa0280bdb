/*
 * Enumerations stored in each thermal sensor record, naming which controller reads the sensor and
 * what part of the board it measures.
 */
namespace GPU.NVIDIA
{
    public enum NV_THERMAL_CONTROLLER
    {
        NVAPI_THERMAL_CONTROLLER_ADM1032 = 2,
        NVAPI_THERMAL_CONTROLLER_ADT7473 = 8,
        NVAPI_THERMAL_CONTROLLER_GPU_INTERNAL = 1,
        NVAPI_THERMAL_CONTROLLER_LM64 = 7,
        NVAPI_THERMAL_CONTROLLER_LM89 = 6,
        NVAPI_THERMAL_CONTROLLER_LM99 = 5,
        NVAPI_THERMAL_CONTROLLER_MAX1617 = 4,
        NVAPI_THERMAL_CONTROLLER_MAX6649 = 3,
        NVAPI_THERMAL_CONTROLLER_NONE = 0,
        NVAPI_THERMAL_CONTROLLER_OS = 11,
        NVAPI_THERMAL_CONTROLLER_SBMAX6649 = 9,
        /// <summary>
        /// Both enums use -1 for an unknown value and 0 for none, so a zeroed record reads as NONE
        /// rather than UNKNOWN.
        /// </summary>
        NVAPI_THERMAL_CONTROLLER_UNKNOWN = -1,
        NVAPI_THERMAL_CONTROLLER_VBIOSEVT = 10
    }

    public enum NV_THERMAL_TARGET
    {
        /// <summary>
        /// ALL equals 15, the sum of the four single targets 1 + 2 + 4 + 8, although the enum is
        /// not marked as flags.
        /// </summary>
        NVAPI_THERMAL_TARGET_ALL = 15,
        NVAPI_THERMAL_TARGET_BOARD = 8,
        NVAPI_THERMAL_TARGET_GPU = 1,
        NVAPI_THERMAL_TARGET_MEMORY = 2,
        NVAPI_THERMAL_TARGET_NONE = 0,
        NVAPI_THERMAL_TARGET_POWER_SUPPLY = 4,
        NVAPI_THERMAL_TARGET_UNKNOWN = -1,
    }
}
