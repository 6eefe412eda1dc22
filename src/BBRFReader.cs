/*
 * Wraps the native reader library bbappapi.dll for managed callers. Each public method of
 * BBRFReader passes its arguments unchanged to a private static extern declaration and returns
 * that call's result as it comes, with no checks, conversions or retries. The class holds no
 * fields, so every instance reaches the same native state, and opening, configuring or closing
 * through one instance is seen by all others. Data moves in and out through caller-supplied arrays
 * and the two settings structs, which the native side reads from or writes into. Native status
 * values are returned raw and are never turned into exceptions.
 */
using System;
using System.Text;

namespace Cydevik.RFID
{
    /// <summary>
    /// Marshalled with the default sequential layout, so the fields reach native code in
    /// declaration order as a 4-byte unsigned value followed by a 1-byte signed value. Reordering
    /// or retyping them changes the memory the native side reads.
    /// </summary>
    public struct CommSettings
    {
        public UInt32 baudrate;
        public SByte protocol;

    }

    /// <summary>
    /// Uses the same sequential layout rule as CommSettings, with one more byte at the end.
    /// GetReaderConfig fills it through a ref, so its field order and sizes must match what the
    /// native side writes.
    /// </summary>
    public struct ReaderSettings
    {
        public UInt32 baudrate;
        public SByte protocol;
        public Byte stationID;
    }
    /// <summary>
    /// Each extern below names its native export through EntryPoint, so the private method name is
    /// free to differ from it. For the baud-rate pair the export is spelled Baudrate while the
    /// method is spelled BaudRate, and only the EntryPoint string is looked up. The DLL is loaded
    /// and each export is bound on its first call, so a missing library or export only shows up
    /// then, as DllNotFoundException or EntryPointNotFoundException.
    /// </summary>
    public class BBRFReader
    {

        /// <summary>
        /// DllImport's default character set is ANSI, so strCommDevice is passed as a
        /// null-terminated ANSI string, and a null string arrives as a null pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_OpenComm")]
        private static extern SByte BBRFReader_OpenComm(string strCommDevice, Byte byAutoDetect, ref CommSettings pCommsetting);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_CloseComm")]
        private static extern void BBRFReader_CloseComm();

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_OpenReader")]
        private static extern UInt32 BBRFReader_OpenReader(Byte byId, Int16 sReaderType);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_CloseReader")]
        private static extern UInt32 BBRFReader_CloseReader();

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_EmptyCommRcvBuffer")]
        private static extern void BBRFReader_EmptyCommRcvBuffer();

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetResumeState")]
        private static extern SByte BBRFReader_GetResumeState();

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_SetCommBaudrate")]
        private static extern void BBRFReader_SetCommBaudRate(UInt32 dwBaudRate);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetCommBaudrate")]
        private static extern UInt32 BBRFReader_GetCommBaudRate();

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetCommProtocol")]
        private static extern UInt32 BBRFReader_GetCommProtocol();

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_SetCommProtocol")]
        private static extern void BBRFReader_SetCommProtocol(Byte byProtocol);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_SetCommTimeout")]
        private static extern void BBRFReader_SetCommTimeout(UInt32 dwTimeout);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetCommTimeout")]
        private static extern UInt32 BBRFReader_GetCommTimeout();

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetReaderConfigA")]
        private static extern void BBRFReader_GetReaderConfigA(ref ReaderSettings tSet);

        /// <summary>
        /// Byte and SByte arrays are blittable, so the marshaller pins them and passes a pointer to
        /// the first element. Whatever the native side writes lands directly in the caller's array.
        /// No length goes with the pointer, here or in the other externs that take a buffer, and a
        /// null array is passed as a null pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetReaderType")]
        private static extern StringBuilder BBRFReader_GetReaderType(Byte[] szDeviceVersion);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetDebugOutputState")]
        private static extern SByte BBRFReader_GetDebugOutputState();

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_SetDebugOutputState")]
        private static extern void BBRFReader_SetDebugOutputState(Byte byActive);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetDebugOutput")]
        private static extern StringBuilder BBRFReader_GetDebugOutput(Byte[] abyBuffer);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_SendCommand")]
        private static extern UInt32 BBRFReader_SendCommand(Byte[] szReaderCmd, Byte[] abyData);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_SendCommandGetData")]
        private static extern UInt32 BBRFReader_SendCommandGetData(Byte[] szReaderCmd, Byte[] abyData, Byte[] abyResultBuf);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_SendCommandGetDataTimeout")]
        private static extern UInt32 BBRFReader_SendCommandGetDataTimeout(Byte[] szReaderCmd, Byte[] abyData, Byte[] abyResultBuf, Int32 nTimeout);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetData")]
        private static extern UInt32 BBRFReader_GetData(Byte[] abyResultBuf);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetDataTimeout")]
        private static extern UInt32 BBRFReader_GetDataTimeout(Byte[] abyResultBuf, UInt32 dwTimeout);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_DESFire")]
        private static extern UInt32 BBRFReader_DESFire(Byte byCommand, Byte[] abyData, Byte[] abyResultBuf);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetDESFireSAMTimeout")]
        private static extern SByte BBRFReader_GetDESFireSAMTimeout();

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_SetDESFireSAMTimeout")]
        private static extern void BBRFReader_SetDESFireSAMTimeout(Byte byTimeout);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_DESEncrypt")]
        private static extern StringBuilder BBRFReader_DESEncrypt(Byte byOptions, Byte[] abyKey, Byte[] abyData, Int32 nLength, Byte[] abyBuffer);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_DESDecrypt")]
        private static extern StringBuilder BBRFReader_DESDecrypt(Byte byOptions, Byte[] abyKey, Byte[] abyData, Int32 nLength, Byte[] abyBuffer);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_ResetReader")]
        private static extern UInt32 BBRFReader_ResetReader();

        /// <summary>
        /// With no MarshalAs attribute, a bool return value or parameter is marshalled as a 4-byte
        /// Win32 BOOL, and any nonzero value reads back as true.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_CloseICComm")]
        private static extern bool BBRFReader_CloseICComm();

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_OpenICComm")]
        private static extern bool BBRFReader_OpenICComm();

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_ICPowerDown")]
        private static extern bool BBRFReader_ICPowerDown(bool bIsSAM, Byte[] pbyResultBuf);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_ICPowerOn")]
        private static extern bool BBRFReader_ICPowerOn(bool bIsSAM, Byte[] pbyInputParam, Byte[] pbyResultBuf);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_ICChangePPS")]
        private static extern bool BBRFReader_ICChangePPS(bool bIsSAM, Byte[] pbyInputParam, Byte[] pbyResultBuf);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_ICChangebaudrate")]
        private static extern bool BBRFReader_ICChangebaudrate(UInt32 dwBaudRate, Byte[] pbyResultBuf);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_SAMSlotIOMode")]
        private static extern bool BBRFReader_SAMSlotIOMode(bool bIsSAM, Byte byMode, Byte[] pbyResultBuf);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_SAMDefType")]
        private static extern bool BBRFReader_SAMDefType(Byte bySAMSelectType, Byte bySlotSAM, Byte[] pbyResultBuf);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_ICDefType")]
        private static extern bool BBRFReader_ICDefType(Byte byICSelectType, Byte[] pbyResultBuf);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_SendSAMCommand")]
        private static extern bool BBRFReader_SendSAMCommand(bool bIsSAM, Byte[] pbyInputData);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetSAMData")]
        private static extern bool BBRFReader_GetSAMData(Byte[] pbyResultBuf);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetSAMDataTimeout")]
        private static extern bool BBRFReader_GetSAMDataTimeout(Byte[] pbyResultBuf, UInt32 dwTimeout);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetICStatus")]
        private static extern bool BBRFReader_GetICStatus(bool bIsSAM, Byte[] pbyResponBuf);

        /// <summary>
        /// Unlike the other buffers, the version buffer is declared SByte[], so bytes above 127
        /// read as negative numbers in C#. For example, 0xC8 appears as -56.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_GetICVersion")]
        private static extern bool BBRFReader_GetICVersion(SByte[] pGetVersion, ref byte byLengthOfData);

        [System.Runtime.InteropServices.DllImport("bbappapi.dll", EntryPoint = "BBRFReader_Calypso")]
        private static extern UInt32 BBRFReader_Calypso(Byte byCommand, Byte[] abyData, Byte[] abyResultBuf);

        /// <summary>
        /// Because commsetting is a by-value parameter, the ref below passes this method's own
        /// copy. Anything the native side writes into the struct therefore does not reach the
        /// caller; pass it through GetReaderConfig-style ref handling if that is ever needed.
        /// </summary>
        public SByte OpenComm(String strCommDevice, Byte byAutoDetect, CommSettings commsetting)
        {
            return BBRFReader_OpenComm(strCommDevice, byAutoDetect, ref commsetting);
        }

        public void CloseComm()
        {
            BBRFReader_CloseComm();
        }

        public UInt32 OpenReader(Byte byId, Int16 sReaderType)
        {
            return BBRFReader_OpenReader(byId, sReaderType);
        }

        public UInt32 CloseReader()
        {
            return BBRFReader_CloseReader();
        }

        public void EmptyCommRcvBuffer()
        {
            BBRFReader_EmptyCommRcvBuffer();
        }

        public SByte GetResumeState()
        {
            return BBRFReader_GetResumeState();
        }

        public void SetCommBaudRate(UInt32 dwBaudRate)
        {
            BBRFReader_SetCommBaudRate(dwBaudRate);
        }

        public UInt32 GetCommBaudRate()
        {
            return BBRFReader_GetCommBaudRate();
        }

        public UInt32 GetCommProtocol()
        {
            return BBRFReader_GetCommProtocol();
        }

        public void SetCommProtocol(Byte byProtocol)
        {
            BBRFReader_SetCommProtocol(byProtocol);
        }

        public void SetCommTimeout(UInt32 dwTimeout)
        {
            BBRFReader_SetCommTimeout(dwTimeout);
        }

        public UInt32 GetCommTimeout()
        {
            return BBRFReader_GetCommTimeout();
        }

        /// <summary>
        /// The ref goes straight through to the native call, so the caller's own ReaderSettings
        /// variable is what gets filled in.
        /// </summary>
        public void GetReaderConfig(ref ReaderSettings tSet)
        {
            BBRFReader_GetReaderConfigA(ref tSet);
        }

        /// <summary>
        /// The StringBuilder returned by the native call is discarded. The only result the caller
        /// sees is whatever was written into szDeviceVersion, which must be large enough because no
        /// size is sent.
        /// </summary>
        public void GetReaderType(Byte[] szDeviceVersion)
        {
            BBRFReader_GetReaderType(szDeviceVersion);
        }
        public SByte GetDebugOutputState()
        {
            return BBRFReader_GetDebugOutputState();
        }

        public void SetDebugOutputState(Byte byActive)
        {
            BBRFReader_SetDebugOutputState(byActive);
        }

        /// <summary>
        /// As with GetReaderType, the native return value is dropped, and output reaches the caller
        /// only through abyBuffer.
        /// </summary>
        public void GetDebugOutput(Byte[] abyBuffer)
        {
            BBRFReader_GetDebugOutput(abyBuffer);
        }

        /// <summary>
        /// Unlike the two GetData variants of SendCommand, this call has no result buffer, so the
        /// only thing that comes back from it is the UInt32 status.
        /// </summary>
        public UInt32 SendCommand(Byte[] szReaderCmd, Byte[] abyData)
        {
            return BBRFReader_SendCommand(szReaderCmd, abyData);
        }

        public UInt32 SendCommandGetData(Byte[] szReaderCmd, Byte[] abyData, Byte[] abyResultBuf)
        {
            return BBRFReader_SendCommandGetData(szReaderCmd, abyData, abyResultBuf);
        }

        /// <summary>
        /// nTimeout is signed here, while GetDataTimeout and GetSAMDataTimeout take an unsigned
        /// value. Each is passed through as given, so a negative value here reaches the native side
        /// unchanged.
        /// </summary>
        public UInt32 SendCommandGetDataTimeout(Byte[] szReaderCmd, Byte[] abyData, Byte[] abyResultBuf, Int32 nTimeout)
        {
            return BBRFReader_SendCommandGetDataTimeout(szReaderCmd, abyData, abyResultBuf, nTimeout);
        }

        public UInt32 GetData(Byte[] abyResult)
        {
            return BBRFReader_GetData(abyResult);
        }

        public UInt32 GetDataTimeout(Byte[] abyResultBuf, UInt32 dwTimeout)
        {
            return BBRFReader_GetDataTimeout(abyResultBuf, dwTimeout);
        }

        public UInt32 DESFire(Byte byCommand, Byte[] abyData, Byte[] abyResultBuf)
        {
            return BBRFReader_DESFire(byCommand, abyData, abyResultBuf);
        }

        public SByte GetDESFireSAMTimeout()
        {
            return BBRFReader_GetDESFireSAMTimeout();
        }

        public void SetDESFireSAMTimeout(Byte byTimeout)
        {
            BBRFReader_SetDESFireSAMTimeout(byTimeout);
        }

        /// <summary>
        /// nLength is passed independently of abyData.Length and the size of abyBuffer, and nothing
        /// here compares them, so the caller must keep it within both arrays. The native return
        /// value is dropped, and any output reaches the caller only through the arrays; DESDecrypt
        /// below follows the same rules.
        /// </summary>
        public void DESEncrypt(Byte byOptions, Byte[] abyKey, Byte[] abyData, Int32 nLength, Byte[] abyBuffer)
        {
            BBRFReader_DESEncrypt(byOptions, abyKey, abyData, nLength, abyBuffer);
        }

        public void DESDecrypt(Byte byOptions, Byte[] abyKey, Byte[] abyData, Int32 nLength, Byte[] abyBuffer)
        {
            BBRFReader_DESDecrypt(byOptions, abyKey, abyData, nLength, abyBuffer);
        }

        public UInt32 ResetReader()
        {
            return BBRFReader_ResetReader();
        }

        public bool CloseICComm()
        {
            return BBRFReader_CloseICComm();
        }

        public bool OpenICComm()
        {
            return BBRFReader_OpenICComm();
        }

        /// <summary>
        /// The IC and SAM methods from here on report the outcome as bool rather than as the UInt32
        /// status used by the reader methods above. Callers therefore branch on true or false, and
        /// anything more detailed can only come from the result buffer.
        /// </summary>
        public bool ICPowerDown(bool bIsSAM, Byte[] pbyResultBuf)
        {
            return BBRFReader_ICPowerDown(bIsSAM, pbyResultBuf);
        }

        public bool ICPowerOn(bool bIsSAM, Byte[] pbyInputParam, Byte[] pbyResultBuf)
        {
            return BBRFReader_ICPowerOn(bIsSAM, pbyInputParam, pbyResultBuf);
        }

        public bool ICChangePPS(bool bIsSAM, Byte[] pbyInputParam, Byte[] pbyResultBuf)
        {
            return BBRFReader_ICChangePPS(bIsSAM, pbyInputParam, pbyResultBuf);
        }

        public bool ICChangebaudrate(UInt32 dwBaudRate, Byte[] pbyResultBuf)
        {
            return BBRFReader_ICChangebaudrate(dwBaudRate, pbyResultBuf);
        }

        public bool SAMSlotIOMode(bool bIsSAM, Byte byMode, Byte[] pbyResultBuf)
        {
            return BBRFReader_SAMSlotIOMode(bIsSAM, byMode, pbyResultBuf);
        }

        public bool SAMDefType(Byte bySAMSelectType, Byte bySlotSAM, Byte[] pbyResultBuf)
        {
            return BBRFReader_SAMDefType(bySAMSelectType, bySlotSAM, pbyResultBuf);
        }

        public bool ICDefType(Byte byICSelectType, Byte[] pbyResultBuf)
        {
            return BBRFReader_ICDefType(byICSelectType, pbyResultBuf);
        }

        /// <summary>
        /// This call has no result buffer, so nothing but the bool comes back from it. Any response
        /// data is read afterwards through GetSAMData or GetSAMDataTimeout, each with a
        /// caller-sized array.
        /// </summary>
        public bool SendSAMCommand(bool bIsSAM, Byte[] pbyInputData)
        {
            return BBRFReader_SendSAMCommand(bIsSAM, pbyInputData);
        }

        public bool GetSAMData(Byte[] pbyResultBuf)
        {
            return BBRFReader_GetSAMData(pbyResultBuf);
        }

        public bool GetSAMDataTimeout(Byte[] pbyResultBuf, UInt32 dwTimeout)
        {
            return BBRFReader_GetSAMDataTimeout(pbyResultBuf, dwTimeout);
        }

        public bool GetICStatus(bool bIsSAM, Byte[] pbyResponBuf)
        {
            return BBRFReader_GetICStatus(bIsSAM, pbyResponBuf);
        }

        /// <summary>
        /// byLengthOfData is passed by ref, so the caller's variable holds the length reported by
        /// the native side after the call; both are valid only when the result is true.
        /// </summary>
        public bool GetICVersion(SByte[] pGetVersion, ref byte byLengthOfData)
        {
            return BBRFReader_GetICVersion(pGetVersion, ref byLengthOfData);
        }

        /// <summary>
        /// Calypso has the same shape as DESFire: a one-byte command, an input array and a result
        /// array, with the native UInt32 status returned unchanged.
        /// </summary>
        public UInt32 Calypso(Byte byCommand, Byte[] abyData, Byte[] abyResultBuf)
        {
            return BBRFReader_Calypso(byCommand, abyData, abyResultBuf);
        }

    }
}
