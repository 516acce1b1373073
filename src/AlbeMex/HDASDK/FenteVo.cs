/*
 * Wraps a native audio helper library so callers can read or switch an AI noise-reduction property
 * on one of three known audio devices. DriverInstance forwards each call to an exported function,
 * turning the CmDataFlow enum into an int and native jack-type codes into readable names. FenteVo
 * starts the library, then walks the device list for the chosen data flow, selecting each device
 * in turn. It stops at the first device whose friendly name contains the expected name and whose
 * jack type matches. It reselects that device, reads or writes the property, and shuts the library
 * down.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace HDASDK
{
    /// <summary>
    /// Process-wide single object over the native entry points; every method returns the native
    /// status int unchanged except the jack-type helpers, which map codes to strings.
    /// </summary>
    internal class DriverInstance
    {
        /// <summary>
        /// Resolved by the platform loader at the first call into any import below, not when the
        /// class loads.
        /// </summary>
        public const string DLLPath = "HDASDKHelper.dll";

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int HDASDK_Init();

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int HDASDK_GetDeviceCount(int dataFlow, ref uint value);

        /// <summary>
        /// friendlyName is filled by native code as a wide-character buffer; maxLength should not
        /// exceed the StringBuilder capacity the caller allocated.
        /// </summary>
        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int HDASDK_GetDeviceFriendlyName(int dataFlow, StringBuilder friendlyName, int maxLength);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int HDASDK_SelectDeviceById(int dataFlow, int id);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int HDASDK_SelectDevice(int dataFlow, int jackType);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int HDASDK_GetRenderJackType();

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int HDASDK_GetCaptureJackType();

        /// <summary>
        /// The property name is passed as a null-terminated UTF-16 string and the result comes back
        /// through the ref int.
        /// </summary>
        [DllImport(DLLPath,CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int HDASDK_GetProperty(int dataFlow, [MarshalAs(UnmanagedType.LPWStr)]string property, ref int value);

        [DllImport(DLLPath,CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int HDASDK_SetProperty(int dataFlow, [MarshalAs(UnmanagedType.LPWStr)]string property, int value);

        [DllImport(DLLPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int HDASDK_Uninit();





        private DriverInstance()
        {
            
        }
        /// <summary>
        /// Returns the one object created by the static field initializer, which runs before the
        /// type is first used even though the field is declared at the end of the class.
        /// </summary>
        public static DriverInstance getInstance()
        {
            return instance;
        }
        public int SDKInit() { return HDASDK_Init(); }
        public int GetDeviceCount(CmDataFlow dataFlow, ref uint value)
        {
            return HDASDK_GetDeviceCount((int)dataFlow, ref value);
        }
        public int SelectDeviceById(CmDataFlow dataFlow, int id)
        {
            return HDASDK_SelectDeviceById((int)dataFlow, id);
        }

        /// <summary>
        /// Accepts only the render flow and only the jack names "CommunicationSpeaker" (code 20) or
        /// "Headset" (code 13); any other name returns -1, capture returns -2, and any other cast
        /// flow value returns -3, so these negatives are produced without calling native code.
        /// </summary>
        public int SelectDevice(CmDataFlow dataFlow, string jackType)
        {
            if (dataFlow == CmDataFlow.eRender)
            {
                CmJackType jack = CmJackType.CJT_Unknown;
                if (jackType == "CommunicationSpeaker")
                {
                    jack = CmJackType.CJT_CommunicationSpeaker;
                }
                else if (jackType == "Headset")
                {
                    jack = CmJackType.CJT_Headset;
                }
                if (jack != CmJackType.CJT_Unknown)
                {
                    return HDASDK_SelectDevice((int)CmDataFlow.eRender, (int)jack);
                }
                else
                {
                    return -1;
                }
            }
            else if (dataFlow == CmDataFlow.eCapture)
            {
                return -2;
            }
            return -3;
        }

        /// <summary>
        /// Dispatches on flow and returns null for a value outside the two enum members.
        /// </summary>
        public string GetJackType(CmDataFlow dataFlow)
        {
            if (dataFlow == CmDataFlow.eRender)
            {
                return GetRenderJackType();
            }
            else if (dataFlow == CmDataFlow.eCapture)
            {
                return GetCaptureJackType();
            }
            return null;
        }



        /// <summary>
        /// Names only five render codes; any other code comes back as its decimal text, so an
        /// unknown render jack (code 0) yields "0", unlike the capture mapping, which yields
        /// "Unknown".
        /// </summary>
        public string GetRenderJackType()
        {
            string result = null;
            int jackType = HDASDK_GetRenderJackType();
            if (jackType == (int)CmJackType.CJT_Speaker)
            {
                result = "Speaker";
            }
            else if (jackType == (int)CmJackType.CJT_Headphone)
            {
                result = "Headphone";
            }
            else if (jackType == (int)CmJackType.CJT_SpeakerQuarter)
            {
                result = "SpeakerQuarter";
            }
            else if (jackType == (int)CmJackType.CJT_CommunicationSpeaker)
            {
                result = "CommunicationSpeaker";
            }
            else if (jackType == (int)CmJackType.CJT_Headset)
            {
                result = "Headset";
            }
            else
            {
                result = jackType.ToString();
            }
            return result;
        }

        /// <summary>
        /// Here code 0 maps to "Unknown", which is the string the headphone device's capture lookup
        /// compares against.
        /// </summary>
        public string GetCaptureJackType()
        {
            string result = null;
            int jackType = HDASDK_GetCaptureJackType();
            if (jackType == (int)CmJackType.CJT_Microphone)
            {
                result = "Microphone";
            }
            else if (jackType == (int)CmJackType.CJT_Line)
            {
                result = "Line";
            }
            else if (jackType == (int)CmJackType.CJT_Headset)
            {
                result = "Headset";
            }
            else if (jackType == (int)CmJackType.CJT_FrontMic)
            {
                result = "FrontMic";
            }
            else if (jackType == (int)CmJackType.CJT_Unknown)
            {
                result = "Unknown";
            }
            else
            { 
                // Unlisted codes such as 7 become "7", which never equals a named jack type, so
                // such devices never match.
                result = jackType.ToString();
            }
            return result;
        }

        public int GetDeviceFriendlyName(CmDataFlow dataFlow, StringBuilder friendlyName, int maxLength)
        {
            return HDASDK_GetDeviceFriendlyName((int)dataFlow, friendlyName, maxLength);
        }
        public int GetProperty(CmDataFlow dataFlow, string propertyName, ref int outValue)
        {
            return HDASDK_GetProperty((int)dataFlow, propertyName, ref outValue);
        }
        public int SetProperty(CmDataFlow dataFlow, string propertyName, int inValue)
        {
            return HDASDK_SetProperty((int)dataFlow, propertyName, inValue);
        }

        public int SDKUninit() { return HDASDK_Uninit(); }



        private static DriverInstance instance = new DriverInstance();
    }

    public enum CmDataFlow
    {
        eRender,
        eCapture,
    }
    public enum CmJackType
    {
        CJT_Unknown,
        CJT_Speaker,
        CJT_Microphone,
        CJT_Line,
        CJT_SPDIF,
        CJT_Aux,
        CJT_CDPlayer,
        CJT_Headphone,
        CJT_StereoMix,
        CJT_HDMI,
        CJT_DesktopMicrophone,
        CJT_SPDIFInRCA,
        CJT_SpeakerQuarter,
        CJT_Headset,
        CJT_DesktopSpeaker,
        CJT_FrontMic,
        CJT_FrontHeadphone,
        CJT_EchoSuppressingSpeakerphone,
        CJT_SpeakerPhone,
        CJT_MicrophoneArray,
        CJT_CommunicationSpeaker,
    }
    public class FenteVo
    {
        public enum CmDevice
        { 
            CSP102_USB,
            CSP102_Bluetooth,
            XEar1,
        }

        /// <summary>
        /// Keys differ by direction; a flow value outside the enum gives an empty key.
        /// </summary>
        private static string GetAINRPropertyKeyName(CmDataFlow dataFlow)
        {
            string result = "";
            if (dataFlow == CmDataFlow.eRender)
            {
                result = "AI_Playback_NR_Enable";
            }
            else if (dataFlow == CmDataFlow.eCapture)
            {
                result = "AI_NR_Enable";
            }
            return result;
        }

        /// <summary>
        /// Returns the zero-based index of the first matching device for this flow, or -1 when the
        /// device enum is unknown, the count is zero or nothing matches. Matching needs both a
        /// substring hit on the friendly name and an exact jack-type string, so the USB and
        /// Bluetooth entries share a name and are told apart only by jack type.
        /// </summary>
        private static int GetSelectedDeviceId(CmDevice device, CmDataFlow dataFlow)
        {
            string deviceName = "";
            string jackType = "";
            if (device == CmDevice.CSP102_USB)
            {
                deviceName = "Ixveto CSP-102";
                if (dataFlow == CmDataFlow.eRender)
                {
                    jackType = "Speaker";
                }
                else if (dataFlow == CmDataFlow.eCapture)
                {
                    jackType = "Microphone";
                }
            }
            else if (device == CmDevice.CSP102_Bluetooth)
            {
                deviceName = "Ixveto CSP-102";
                if (dataFlow == CmDataFlow.eRender)
                {
                    jackType = "Headset";
                }
                else if (dataFlow == CmDataFlow.eCapture)
                {
                    jackType = "Headset";
                }
            }
            else if (device == CmDevice.XEar1)
            {
                deviceName = "X-Ear 1";
                if (dataFlow == CmDataFlow.eRender)
                {
                    jackType = "Headphone";
                }
                else if (dataFlow == CmDataFlow.eCapture)
                {
                    jackType = "Unknown";
                }
            }
            else
            {
                // Reached only for a cast value outside the three enum members.
                return -1;
            }
            uint deviceCount = 0;
            // The status is ignored; if the call fails, deviceCount stays 0 and the loop does not
            // run.
            DriverInstance.getInstance().GetDeviceCount(dataFlow, ref deviceCount);
            int selectedDeviceId = -1;
            for (int i = 0; i < deviceCount; i++)
            {
                // Selection is stateful in the native library: the name and jack-type queries
                // below report on whichever device was selected last, so this call must come first
                // in each iteration.
                DriverInstance.getInstance().SelectDeviceById(dataFlow, i);
                // A fresh 256-character buffer per device, matching the maxLength passed below.
                StringBuilder devName = new StringBuilder(256);
                DriverInstance.getInstance().GetDeviceFriendlyName(dataFlow, devName, 256);
                if (devName.ToString().Contains(deviceName) && DriverInstance.getInstance().GetJackType(dataFlow) == jackType)
                {
                    selectedDeviceId = i;
                    break;
                }
            }
            // The library is left with the last examined device selected, which is why callers
            // reselect by this id.
            return selectedDeviceId;
        }

        /// <summary>
        /// Returns -1 if initialization fails, -2 if no device matches, otherwise the GetProperty
        /// status.
        /// </summary>
        public static int GetAINREnable2(CmDevice device, CmDataFlow dataFlow, ref bool enable)
        {
            if (DriverInstance.getInstance().SDKInit() != 0)
            {
                return -1;
            }

            int deviceId = GetSelectedDeviceId(device, dataFlow);
            if (deviceId == -1)
            {
                return -2;
            }
            // Restores the matched device, since the search loop may have moved the selection.
            DriverInstance.getInstance().SelectDeviceById(dataFlow, deviceId);

            string propertyKeyName = GetAINRPropertyKeyName(dataFlow);
            int outValue = 0;
            int status = DriverInstance.getInstance().GetProperty(dataFlow, propertyKeyName, ref outValue);
            if (status == 0)
            {
                // Only an exact 1 means enabled; 0 or any other value such as 2 gives false, and
                // on a nonzero status enable keeps the caller's value.
                enable = (outValue == 1 ? true : false);
            }
            // Runs after a successful init and device lookup, so each successful get is one
            // complete init and uninit cycle.
            DriverInstance.getInstance().SDKUninit();
            return status;
        }

        /// <summary>
        /// Same sequence and return codes as the getter, writing 1 for true and 0 for false.
        /// </summary>
        public static int SetAINREnable2(CmDevice device, CmDataFlow dataFlow, bool enable)
        {
            if (DriverInstance.getInstance().SDKInit() != 0)
            {
                return -1;
            }
            int deviceId = GetSelectedDeviceId(device, dataFlow);
            if (deviceId == -1)
            {
                return -2;
            }
            // Needed because the search loop may leave a different device selected.
            DriverInstance.getInstance().SelectDeviceById(dataFlow, deviceId);

            string propertyKeyName = GetAINRPropertyKeyName(dataFlow);

            int inValue = enable == true ? 1 : 0;
            // The status of this write is what the caller receives; the uninit result is
            // discarded.
            int status = DriverInstance.getInstance().SetProperty(dataFlow, propertyKeyName, inValue);
            DriverInstance.getInstance().SDKUninit();
            return status;
        }

    }
}
