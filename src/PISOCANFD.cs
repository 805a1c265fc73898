/*
 * Exposes a native CAN FD board library to .NET as static P/Invoke declarations, with no managed
 * logic between caller and library. Every method returns a 16-bit value from the native call and
 * passes any other results back through out parameters or a caller-supplied byte array, which the
 * marshaler fills after the call returns. Boards are selected by a byte board number and, for
 * per-channel calls, a byte port number, both passed through unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace pisocanfd_net
{
    /// <summary>
    /// Has only static extern members and no fields, so it holds no state of its own and never
    /// needs an instance.
    /// </summary>
    public class PISOCANFD
    {

        /// <summary>
        /// No declaration sets EntryPoint, so the runtime finds each export by the C# method name,
        /// and renaming a method breaks its binding. The DLL loads on first use, so a missing
        /// library or export surfaces as DllNotFoundException or EntryPointNotFoundException at
        /// that call, not when the class loads.
        /// </summary>
        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetDllVersion(out ushort DLLVer);

        /// <summary>
        /// The native side writes all eight out values. Their order here must match the native
        /// parameter order exactly, because P/Invoke binds arguments by position, not by name.
        /// </summary>
        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetBoardInf(byte BoardNo, out ushort wVID, out ushort wDID, out ushort wSVID, out ushort wSDID, out ushort wSAuxID, out ushort wIrqNo, out byte BoardID, out byte BoardSwitchNo);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_TotalBoard(out byte BoardNo);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetCardBoardSwitchNo(byte BoardNo, out byte BoardSwitchNo);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetCardBoardID(byte BoardNo, out byte BoardID);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetCardPortNum(byte BoardNo, out byte PortNum);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetCardFPGAFWVer(byte BoardNo, out byte FPGAFWVer);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_ActiveBoard(byte BoardNo);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_CloseBoard(byte BoardNo);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_BoardIsActive(byte BoardNo, out byte IsActive);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_Reset(byte BoardNo, byte Port);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_Init(byte BoardNo, byte Port);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_SetBitRate(byte BoardNo, byte Port, uint NormalBitRate, uint DataBitRate);
        
        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_SetBitRateWithSP(byte BoardNo, byte Port, uint NormalBitRate,uint DataBitRate,ushort NormalSP,ushort DataSP);
                
        /// <summary>
        /// Byte and byte are the same System.Byte type, so the mixed spelling here and in the
        /// receive calls has no effect on marshaling.
        /// </summary>
        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetBitRate(Byte BoardNo, Byte Port, out uint NormalBitRate, out uint DataBitRate);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetBitRateWithSP(Byte BoardNo, Byte Port, out uint NormalBitRate, out uint DataBitRate, out ushort NormalSP, out ushort DataSP);
        
        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_SetFilterAllPass(byte BoardNo, byte Port);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_SetFilterFormat(byte BoardNo, byte Port, byte inFormat);
                
        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_SetFilter(byte BoardNo, byte Port, byte inFormat, uint inAcceptance, uint inMask);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_SetOPMode(byte BoardNo, byte Port, byte OPMode );

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetOPMode(byte BoardNo, byte Port, out byte OPMode);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_SetISOCRCEn(byte BoardNo, byte Port, byte ISOCRCEn );

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetISOCRCEn(byte BoardNo, byte Port, out byte ISOCRCEn);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_SetFIFOStatus(byte BoardNo, byte Port, byte FIFOState );

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetFIFOStatus(byte BoardNo, byte Port, out byte FIFOState );
        
        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetCANStatus(byte BoardNo, byte Port, out ushort CANStatus, out byte TxErrorCount, out byte RxErrorCount);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetBUSDiagnostic(byte BoardNo, byte Port, out uint BUSDiag0, out uint BUSDiag1);
        
        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_InstallIrq(byte BoardNo);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_RemoveIrq(byte BoardNo);

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_GetIrqStatus(byte BoardNo, out byte IRQST);

        /// <summary>
        /// Data is passed as a pointer to the array's first element and no length goes with it, so
        /// the caller must size the array; a null or short array is not caught on the managed side.
        /// byte is blittable, so the array is normally pinned rather than copied, and [In,Out]
        /// keeps any native writes visible either way.
        /// </summary>
        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_SendCANMsg(byte BoardNo, byte Port, byte Mode, uint Id, byte Type, byte Dlc , [In,Out]byte[] Data);
              
        /// <summary>
        /// Data must be allocated before the call because only its pointer crosses over, while the
        /// library fills the scalar out values. The timestamp arrives split across two 32-bit out
        /// values.
        /// </summary>
        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_RecvCANMsg(Byte BoardNo, Byte Port, out Byte Mode, out uint Id, out Byte Type, out Byte Dlc, [In,Out]Byte[] Data, out uint H_MsgTimeStamps, out uint L_MsgTimeStamps );

        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_RecvCANMsgCnt(Byte BoardNo, Byte Port, out ushort MsgCnt);
                 
        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_TrigTestFPGAFunc(byte BoardNo);
               
        [DllImport("pisocanfd_x64.dll")]
        public static extern ushort CANFD_TrigTestFPGAFunc2(byte BoardNo);
        
    }
}
