/* Stand-in for the vendor's HDASDKHelper.dll (the Ixveto CSP-102 / X-Ear 1 audio driver SDK that
   the program's FenteVo.cs calls). There is no such device here: every call answers "no device" (-1),
   so the program's own "not present" path runs. Built as a shared library named HDASDKHelper.dll. */
#include <stddef.h>

int HDASDK_Init(void) { return -1; }
int HDASDK_GetDeviceCount(int dataFlow, unsigned int *value) { *value = 0; return -1; }
int HDASDK_GetDeviceFriendlyName(int dataFlow, void *friendlyName, int maxLength) { return -1; }
int HDASDK_SelectDeviceById(int dataFlow, int id) { return -1; }
int HDASDK_SelectDevice(int dataFlow, int jackType) { return -1; }
int HDASDK_GetRenderJackType(void) { return 0; }
int HDASDK_GetCaptureJackType(void) { return 0; }
int HDASDK_GetProperty(int dataFlow, const void *property, int *value) { return -1; }
int HDASDK_SetProperty(int dataFlow, const void *property, int value) { return -1; }
int HDASDK_Uninit(void) { return 0; }
