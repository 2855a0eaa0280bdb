/* Stand-in for nvapi64.dll, NVIDIA's driver library (see README): nvapi_QueryInterface hands out
   the functions that the C# code asks for by id, answering from the card file's NVIDIA lines:
   NVIDIA|name|gpu °C|memory °C|board °C|tach RPM|PCIe lanes|... */
#include <stdint.h>
#include "cards.h"

#define NVAPI_OK 0
#define NVAPI_NVIDIA_DEVICE_NOT_FOUND -6
#define NVAPI_INCOMPATIBLE_STRUCT_VERSION -9
#define NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE -101

enum { GPU_TEMPERATURE, MEMORY_TEMPERATURE, BOARD_TEMPERATURE, TACH, PCIE_LANES };

struct thermal_sensor
{
    int controller;
    unsigned defaultMinTemp;
    unsigned defaultMaxTemp;
    unsigned currentTemp;
    int target;
};

struct thermal_settings
{
    unsigned version;
    unsigned count;
    struct thermal_sensor sensor[3];
};

/* A physical GPU handle is the address of one of these bytes, its offset the card's index. */
static char handles[STUB_MAX_CARDS];

static struct stub_card *gpu(void *handle)
{
    return stub_card("NVIDIA", (long)((uintptr_t)handle - (uintptr_t)handles));
}

static int Initialize(void)
{
    return stub_card("NVIDIA", 0) ? NVAPI_OK : NVAPI_NVIDIA_DEVICE_NOT_FOUND;
}

static int EnumPhysicalGPUs(void **gpuHandles, unsigned *count)
{
    struct stub_card cards[STUB_MAX_CARDS];
    *count = stub_cards("NVIDIA", cards);
    for (unsigned i = 0; i < *count; i++)
        gpuHandles[i] = &handles[i];
    return *count ? NVAPI_OK : NVAPI_NVIDIA_DEVICE_NOT_FOUND;
}

static int GPU_GetFullName(void *handle, char *name)
{
    struct stub_card *card = gpu(handle);
    if (!card)
        return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    snprintf(name, 64, "%s", card->name);
    return NVAPI_OK;
}

static int GPU_GetThermalSettings(void *handle, unsigned sensorIndex, struct thermal_settings *settings)
{
    static const int targets[] = { 1, 2, 8 }; /* GPU, MEMORY, BOARD */
    struct stub_card *card = gpu(handle);
    if (!card)
        return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    if (settings->version != (sizeof *settings | 1 << 16))
        return NVAPI_INCOMPATIBLE_STRUCT_VERSION;
    settings->count = 3;
    for (int i = 0; i < 3; i++)
    {
        memset(&settings->sensor[i], 0, sizeof settings->sensor[i]);
        settings->sensor[i].currentTemp = card->value[GPU_TEMPERATURE + i];
        settings->sensor[i].target = targets[i];
    }
    return NVAPI_OK;
}

static int GPU_GetCurrentPCIEDownstreamWidth(void *handle, unsigned *width)
{
    struct stub_card *card = gpu(handle);
    if (!card)
        return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    *width = card->value[PCIE_LANES];
    return NVAPI_OK;
}

static int GPU_GetTachReading(void *handle, unsigned *value)
{
    struct stub_card *card = gpu(handle);
    if (!card)
        return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    *value = card->value[TACH];
    return NVAPI_OK;
}

/* The ids are those of the C# enum NvAPI_Function; any other id has no function here. */
void *nvapi_QueryInterface(unsigned id)
{
    switch (id)
    {
    case 22079528u: return (void *)Initialize;
    case 3853292063u: return (void *)EnumPhysicalGPUs;
    case 3471740575u: return (void *)GPU_GetFullName;
    case 3814984278u: return (void *)GPU_GetThermalSettings;
    case 3494429617u: return (void *)GPU_GetCurrentPCIEDownstreamWidth;
    case 1600160533u: return (void *)GPU_GetTachReading;
    }
    return NULL;
}
