/* Stand-in for atiadlxx.dll, AMD's ADL (see README): the card file's ATI lines are the adapters,
   from index 0 in file order, all present and existing:
   ATI|adapter name|active 0/1|fan flags|min fan %|max fan %|min fan RPM|max fan RPM|
   temperature m°C|fan %|fan RPM|engine clock (10 kHz)|memory clock (10 kHz)|vddc mV|activity %|
   performance level|bus lanes. An adapter index that it did not list fails with ADL_FAIL. */
#include "cards.h"

#define ADL_OK 0
#define ADL_FAIL -1
#define ADL_MAX_PATH 256
#define ADL_DL_FANCTRL_SPEED_TYPE_PERCENT 1
#define ADL_DL_FANCTRL_SPEED_TYPE_RPM 2

enum { ACTIVE, FAN_FLAGS, MIN_FAN_PERCENT, MAX_FAN_PERCENT, MIN_FAN_RPM, MAX_FAN_RPM, TEMPERATURE, FAN_PERCENT, FAN_RPM,
       ENGINE_CLOCK, MEMORY_CLOCK, VDDC, ACTIVITY, PERFORMANCE_LEVEL, BUS_LANES };

struct AdapterInfo
{
    int iSize;
    int iAdapterIndex;
    char strUDID[ADL_MAX_PATH];
    int iBusNumber;
    int iDeviceNumber;
    int iFunctionNumber;
    int iVendorID;
    char strAdapterName[ADL_MAX_PATH];
    char strDisplayName[ADL_MAX_PATH];
    int iPresent;
    int iExist;
    char strDriverPath[ADL_MAX_PATH];
    char strDriverPathExt[ADL_MAX_PATH];
    char strPNPString[ADL_MAX_PATH];
    int iOSDisplayIndex;
};

struct ADLTemperature { int iSize, iTemperature; };
struct ADLFanSpeedInfo { int iSize, iFlags, iMinPercent, iMaxPercent, iMinRPM, iMaxRPM; };
struct ADLFanSpeedValue { int iSize, iSpeedType, iFanSpeed, iFlags; };
struct ADLPMActivity
{
    int iSize, iEngineClock, iMemoryClock, iVddc, iActivityPercent, iCurrentPerformanceLevel;
    int iCurrentBusSpeed, iCurrentBusLanes, iMaximumBusLanes, iReserved;
};

int ADL_Main_Control_Create(void *(*alloc)(int), int enumConnectedAdapters)
{
    return ADL_OK;
}

int ADL_Main_Control_Destroy(void)
{
    return ADL_OK;
}

int ADL_Adapter_NumberOfAdapters_Get(int *numAdapters)
{
    struct stub_card cards[STUB_MAX_CARDS];
    *numAdapters = stub_cards("ATI", cards);
    return ADL_OK;
}

int ADL_Adapter_AdapterInfo_Get(struct AdapterInfo *info, int inputSize)
{
    struct stub_card cards[STUB_MAX_CARDS];
    int count = stub_cards("ATI", cards);
    if (inputSize < count * (int)sizeof *info)
        return ADL_FAIL;
    for (int i = 0; i < count; i++)
    {
        memset(&info[i], 0, sizeof info[i]);
        info[i].iSize = sizeof info[i];
        info[i].iAdapterIndex = i;
        memcpy(info[i].strAdapterName, cards[i].name, ADL_MAX_PATH);
        info[i].iPresent = 1;
        info[i].iExist = 1;
    }
    return ADL_OK;
}

int ADL_Adapter_Active_Get(int adapterIndex, int *status)
{
    struct stub_card *card = stub_card("ATI", adapterIndex);
    if (!card)
        return ADL_FAIL;
    *status = card->value[ACTIVE];
    return ADL_OK;
}

int ADL_Overdrive5_Temperature_Get(int adapterIndex, int thermalControllerIndex, struct ADLTemperature *temperature)
{
    struct stub_card *card = stub_card("ATI", adapterIndex);
    if (!card)
        return ADL_FAIL;
    temperature->iSize = sizeof *temperature;
    temperature->iTemperature = card->value[TEMPERATURE];
    return ADL_OK;
}

int ADL_Overdrive5_FanSpeedInfo_Get(int adapterIndex, int thermalControllerIndex, struct ADLFanSpeedInfo *info)
{
    struct stub_card *card = stub_card("ATI", adapterIndex);
    if (!card)
        return ADL_FAIL;
    info->iSize = sizeof *info;
    info->iFlags = card->value[FAN_FLAGS];
    info->iMinPercent = card->value[MIN_FAN_PERCENT];
    info->iMaxPercent = card->value[MAX_FAN_PERCENT];
    info->iMinRPM = card->value[MIN_FAN_RPM];
    info->iMaxRPM = card->value[MAX_FAN_RPM];
    return ADL_OK;
}

/* iSpeedType picks the unit, as the caller sets it. */
int ADL_Overdrive5_FanSpeed_Get(int adapterIndex, int thermalControllerIndex, struct ADLFanSpeedValue *value)
{
    struct stub_card *card = stub_card("ATI", adapterIndex);
    if (!card || (value->iSpeedType != ADL_DL_FANCTRL_SPEED_TYPE_PERCENT && value->iSpeedType != ADL_DL_FANCTRL_SPEED_TYPE_RPM))
        return ADL_FAIL;
    value->iFanSpeed = card->value[value->iSpeedType == ADL_DL_FANCTRL_SPEED_TYPE_PERCENT ? FAN_PERCENT : FAN_RPM];
    return ADL_OK;
}

int ADL_Overdrive5_CurrentActivity_Get(int adapterIndex, struct ADLPMActivity *activity)
{
    struct stub_card *card = stub_card("ATI", adapterIndex);
    if (!card)
        return ADL_FAIL;
    memset(activity, 0, sizeof *activity);
    activity->iSize = sizeof *activity;
    activity->iEngineClock = card->value[ENGINE_CLOCK];
    activity->iMemoryClock = card->value[MEMORY_CLOCK];
    activity->iVddc = card->value[VDDC];
    activity->iActivityPercent = card->value[ACTIVITY];
    activity->iCurrentPerformanceLevel = card->value[PERFORMANCE_LEVEL];
    activity->iCurrentBusLanes = card->value[BUS_LANES];
    return ADL_OK;
}
