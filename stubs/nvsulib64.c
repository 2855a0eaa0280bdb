/* Stand-in for nvsulib64.dll, the nTune library (see README): readings by physical index from the
   card file's NVIDIA lines: NVIDIA|name|...|arch info|gpu usage %|memory usage %|memory KB|
   cooler %|gpu kHz|memory kHz|shader kHz. An index with no card leaves the outputs as they were. */
#include "cards.h"

enum { ARCH_INFO = 5, GPU_USAGE, MEMORY_USAGE, MEMORY_KB, COOLER_LEVEL, GPU_CLOCK, MEMORY_CLOCK, SHADER_CLOCK };

void *GetGpuArchInfoDll(int index, int *archInfo)
{
    struct stub_card *card = stub_card("NVIDIA", index);
    if (card)
        *archInfo = card->value[ARCH_INFO];
    return card;
}

void *GetGpuPercentageDll(int index, int *unknown, int *gpuLevel)
{
    struct stub_card *card = stub_card("NVIDIA", index);
    if (card)
        *gpuLevel = card->value[GPU_USAGE];
    return card;
}

void *GetFBPercentageDll(int index, int *unknown, int *frameBufferLevel)
{
    struct stub_card *card = stub_card("NVIDIA", index);
    if (card)
        *frameBufferLevel = card->value[MEMORY_USAGE];
    return card;
}

void *GetGpuCoolerLevelDll(int index, int *currentLevel, int *maxLevel, int *minLevel)
{
    struct stub_card *card = stub_card("NVIDIA", index);
    if (card)
        *currentLevel = card->value[COOLER_LEVEL];
    return card;
}

void *GetGpuCurrentClockDll(int index, int *gpuClock, int *memClock, int *shaderClock)
{
    struct stub_card *card = stub_card("NVIDIA", index);
    if (card)
    {
        *gpuClock = card->value[GPU_CLOCK];
        *memClock = card->value[MEMORY_CLOCK];
        *shaderClock = card->value[SHADER_CLOCK];
    }
    return card;
}

void *GetPhysicalFrameBufferSizeDll(int index, int *sizeKB)
{
    struct stub_card *card = stub_card("NVIDIA", index);
    if (card)
        *sizeKB = card->value[MEMORY_KB];
    return card;
}
