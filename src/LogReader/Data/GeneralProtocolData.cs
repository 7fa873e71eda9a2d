/*
 * Defines the command codes and error codes of the device protocol. GeneralProtocolModel casts
 * Code values to and from the protocol library's code type, so each number here must equal the one
 * carried in a frame.
 */
namespace LogReader.Data
{
    static class GeneralProtocolData
    {
        /// <summary>
        /// 通讯指令码
        /// </summary>
        public enum Code
        {
            /// <summary>
            /// Zero is also the default value of any Code variable that was never assigned.
            /// </summary>
            Unknow = 0x00,
            GetAllDescription = 0x10,
            /// <summary>
            /// From here on, requests and their replies sit on consecutive values with the request
            /// first: GetNTCQuantity 0x11 is answered by ReturnNTCQuantity 0x12, and the Set and
            /// Respond pairs further down follow the same pattern.
            /// </summary>
            GetNTCQuantity = 0x11,
            ReturnNTCQuantity = 0x12,
            GetPWMQuantity = 0x13,
            ReturnPWMQuantity = 0x14,
            GetGoalTemperatureQuantity = 0x15,
            ReturnGoalTemperatureQuantity = 0x16,
            GetOverHeatQuantity = 0x17,
            ReturnOverHeatQuantity = 0x18,
            GetSerialNumber = 0x19,
            ReturnSerialNumber = 0x1A,
            GetPIDQuantity = 0x1B,
            ReturnPIDQuantity = 0x1C,
            GetNTCsValue = 0x31,
            ReturnNTCsValue = 0x32,
            GetPWMsValue = 0x33,
            ReturnPWMsValue = 0x34,
            GetGoalTemperaturesValue = 0x35,
            ReturnGoalTemperaturesValue = 0x36,
            GetOverHeatsValue = 0x37,
            ReturnOverHeatsValue = 0x38,
            GetPIDsValue = 0x39,
            ReturnPIDsValue = 0x3A,
            SetGoalTemperaturesValue = 0x3B,
            RespondGoalTemperaturesSet = 0x3C,
            SetOverheatsValue = 0x3D,
            RespondOverHeatsSet = 0x3E,
            SetPIDsValue = 0x3F,
            RespondPIDsSet = 0x40,
            /// <summary>
            /// This request is followed by two codes, 0x42 and 0x43, rather than a single reply.
            /// </summary>
            ReadLogInformation = 0x41,
            ReturnLogInformation = 0x42,
            RespondLogInformationReturn = 0x43,
            GetPWMsRange = 0x44,
            ReturnPWMsRange = 0x45,
            SetPWMsRange = 0x46,
            RespondPWMsRange = 0x47,
            GetSimpleStateChange = 0x48,
            ReturnSimpleStateChange = 0x49,
            GetBatteryPowerValue = 0x4A,
            ReturnBatteryPowerValue = 0x4B,
            SetBLEState = 0x4C,
            ReturnBLEState = 0x4D,
            SetDataTransfer = 0x4E,
            ReturnDataTransfer = 0x4F,
            /// <summary>
            /// GeneralProtocolModel has builders for the four request codes in this block: 0x52,
            /// 0x54, 0x56 and 0x58.
            /// </summary>
            GetLogTimeRange = 0x52,
            ReturnLogTimeRange = 0x53,
            SetTimeRangeForLogData = 0x54,
            ReturnLogDataSize = 0x55,
            GetNextLogData = 0x56,
            ReturnLogData = 0x57,
            SetEndLogDataRead = 0x58,
            ResponeELDG = 0x59,
            GetVersion = 0x5A,
            ReturnVersion = 0x5B,
            /// <summary>
            /// ReturnDeviceName has no matching Get code in this enum.
            /// </summary>
            ReturnDeviceName = 0x5C,
            InitialSystem = 0x5D,
            ResponeIntial = 0x5E,
            ResetPassword = 0x5F,
            ResponeResetPassword = 0x60,
            DeleteLogData = 0x61,
            ResponeDeleteLogData = 0x62,
        }
        /// <summary>
        /// 错误码
        /// </summary>
        public enum Error
        {
            /// <summary>
            /// GeneralProtocolModel.responeELDG counts a reply as success only when its first byte
            /// equals this value, 0x01; there is no member for zero.
            /// </summary>
            Ok = 0x01,
            VersionInconsistency = 0x02,
        }
    }
}
