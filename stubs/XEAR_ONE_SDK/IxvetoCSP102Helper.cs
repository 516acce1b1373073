// Stand-in for the XEAR ONE vendor driver SDK (Windows only, not available): no Ixveto CSP-102 / X-Ear 1 device
// is present, so every call answers "no device" and the program's own no-device path runs.
namespace XEAR_ONE_SDK;

public class XearONESDK
{
    public enum CmDataFlow { CM_RENDER, CM_CAPTURE }
}

public static class IxvetoCSP102Helper
{
    private const int NoDevice = -1;

    public static int SetAINREnable(int deviceIndex, XearONESDK.CmDataFlow dataFlow, bool enable) => NoDevice;
}
