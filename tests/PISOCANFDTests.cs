/*
 * These tests run the driver calls on board 0 by sending from port 0 to port 1, then check status
 * codes, counters, settings and received frames. The constructor resets the board and both ports
 * before each test. Ok folds several calls into one assertion that they all returned zero. The
 * constants are the nonzero statuses that the tests expect.
 */
using Xunit;
using static pisocanfd_net.PISOCANFD;

namespace pisocanfd_net;

// One class: xunit runs its tests one at a time, as the stand-in has one state.
public class PISOCANFDTests
{
    const int BoardErr = 1, PortErr = 2, Inactive = 3, DlcErr = 4, NoAck = 5, Empty = 6;

    /// <summary>
    /// Comparing against an all-zero array of the same length makes a failure show which position
    /// held a nonzero status.
    /// </summary>
    static void Ok(params ushort[] statuses) => Assert.Equal(new ushort[statuses.Length], statuses);

    static ushort Send(byte mode, uint id) => CANFD_SendCANMsg(0, 0, mode, id, 0, 8, new byte[64]);

    /// <summary>
    /// xunit builds a new instance for each test, so this runs first every time and undoes what
    /// earlier tests left: a closed board, installed interrupts, changed filters and reset ports.
    /// </summary>
    public PISOCANFDTests()
    {
        Ok(CANFD_ActiveBoard(0), CANFD_RemoveIrq(0));
        for (byte p = 0; p < 2; p++)
            Ok(CANFD_Reset(0, p), CANFD_SetFilterAllPass(0, p), CANFD_Init(0, p));
    }

    [Fact]
    public void DriverVersion()
    {
        Ok(CANFD_GetDllVersion(out ushort version));
        Assert.NotEqual(0, version);
    }

    [Fact]
    public void BoardIdentity()
    {
        Ok(CANFD_TotalBoard(out byte count), CANFD_GetCardBoardID(0, out byte id0), CANFD_GetCardBoardSwitchNo(0, out byte sw0));
        Ok(CANFD_GetBoardInf(1, out _, out _, out _, out _, out _, out _, out byte id, out byte sw), CANFD_GetCardFPGAFWVer(1, out _));
        Ok(CANFD_GetCardBoardID(1, out byte id1), CANFD_GetCardBoardSwitchNo(1, out byte sw1), CANFD_GetCardPortNum(1, out byte ports));
        // Only two boards are counted, so board 2 is refused.
        Assert.Equal((2, id1, sw1, 2, BoardErr), (count, id, sw, ports, CANFD_GetCardBoardID(2, out _)));
        Assert.True(id0 != id1 && sw0 != sw1);
    }

    [Fact]
    public void OpenAndClose()
    {
        Ok(Send(0, 1), CANFD_CloseBoard(0), CANFD_BoardIsActive(0, out byte active));
        // Once the board is closed, queue calls refuse with Inactive.
        Assert.Equal((0, Inactive), (active, CANFD_RecvCANMsgCnt(0, 1, out _)));
        Ok(CANFD_ActiveBoard(0), CANFD_RecvCANMsgCnt(0, 1, out ushort count));
        // Reactivating alone loses the earlier frame and leaves port 1 no longer acknowledging.
        Assert.Equal((0, NoAck), (count, Send(0, 1)));
    }

    [Fact]
    public void InitAndReset()
    {
        Ok(Send(0, 1), CANFD_Reset(0, 1), CANFD_RecvCANMsgCnt(0, 1, out ushort count));
        // Reset empties the port 1 queue and stops it acknowledging; port 2 is out of range.
        Assert.Equal((0, NoAck, PortErr), (count, Send(0, 1), CANFD_Init(0, 2)));
    }

    [Fact]
    public void BitTiming()
    {
        Ok(CANFD_SetBitRateWithSP(0, 1, 500000, 2000000, 800, 750), CANFD_SetBitRate(0, 1, 1000000, 5000000));
        Ok(CANFD_GetBitRateWithSP(0, 1, out _, out _, out ushort nominalSP, out ushort dataSP), CANFD_GetBitRate(0, 1, out uint nominal, out uint data));
        // SetBitRate replaces both rates but keeps the sample points set just before it.
        Assert.Equal((1000000u, 5000000u, 800, 750), (nominal, data, nominalSP, dataSP));
    }

    [Fact]
    public void AcceptanceFilter()
    {
        // 0x12F & 0x7F0 = 0x120 matches, but 0x130 does not, and a mode 0 frame is also refused
        // under this filter.
        Ok(CANFD_SetFilter(0, 1, 1, 0x120, 0x7F0), Send(1, 0x12F));
        Assert.Equal((NoAck, NoAck), (Send(1, 0x130), Send(0, 0x12F)));
        // After format 0, mode 0 frames pass and mode 1 frames are refused until all-pass is set
        // again.
        Ok(CANFD_SetFilterFormat(0, 1, 0), Send(0, 0x555));
        Assert.Equal(NoAck, Send(1, 0x555));
        Ok(CANFD_SetFilterAllPass(0, 1), Send(1, 0x555));
    }

    [Fact]
    public void PortOptions()
    {
        Ok(CANFD_SetOPMode(0, 1, 2), CANFD_SetISOCRCEn(0, 1, 1), CANFD_SetFIFOStatus(0, 1, 3));
        Ok(CANFD_GetOPMode(0, 1, out byte mode), CANFD_GetISOCRCEn(0, 1, out byte crc), CANFD_GetFIFOStatus(0, 1, out byte fifo));
        Assert.Equal((2, 1, 3), (mode, crc, fifo));
    }

    [Fact]
    public void SendFrame()
    {
        byte[] data = new byte[64], got = new byte[64];
        data[0] = data[31] = data[32] = 7;
        Ok(CANFD_SendCANMsg(0, 0, 1, 0x1ABCDEF, 1, 13, data), CANFD_RecvCANMsg(0, 1, out byte mode, out uint id, out byte type, out byte dlc, got, out _, out _));
        // DLC 13 means 32 bytes, and 16 lies beyond the codes 0 to 15.
        Assert.Equal((1, 0x1ABCDEFu, 1, 13, DlcErr), (mode, id, type, dlc, CANFD_SendCANMsg(0, 0, 0, 1, 0, 16, data)));
        Assert.Equal(data[..32], got[..32]);
        // Byte 32 was set to 7, but only 32 bytes travel, so it stays zero.
        Assert.Equal(0, got[32]);
    }

    [Fact]
    public void ReceiveFrames()
    {
        Ok(Send(0, 1), Send(0, 2), CANFD_RecvCANMsgCnt(0, 1, out ushort count));
        Ok(CANFD_RecvCANMsg(0, 1, out _, out uint id, out _, out _, new byte[64], out uint high, out uint low));
        Ok(CANFD_RecvCANMsg(0, 1, out _, out uint id2, out _, out _, new byte[64], out _, out _));
        Assert.NotEqual(0ul, (ulong)high << 32 | low);
        // Frames come out in the order they were sent, and reading an empty queue returns Empty.
        Assert.Equal((2, 1u, 2u, Empty), (count, id, id2, CANFD_RecvCANMsg(0, 1, out _, out _, out _, out _, new byte[64], out _, out _)));
    }

    [Fact]
    public void BusStatus()
    {
        Ok(Send(0, 1), CANFD_GetCANStatus(0, 1, out ushort status, out _, out _));
        Ok(CANFD_GetBUSDiagnostic(0, 0, out uint sent, out _), CANFD_GetBUSDiagnostic(0, 1, out _, out uint received));
        Assert.Equal((3, 1u, 1u), (status, sent, received));
        Ok(CANFD_Reset(0, 1));
        // Port 1 was reset, so none of these sends is acknowledged.
        for (int i = 0; i < 40; i++)
            Send(0, 1);
        Ok(CANFD_GetCANStatus(0, 0, out status, out byte tx, out _));
        Assert.Equal((5, 255, NoAck), (status, tx, Send(0, 1)));
    }

    [Fact]
    public void Interrupts()
    {
        Ok(Send(0, 1), CANFD_GetIrqStatus(0, out byte none), CANFD_InstallIrq(0), CANFD_GetIrqStatus(0, out byte installed));
        Ok(CANFD_RemoveIrq(0), CANFD_GetIrqStatus(0, out byte removed));
        Assert.Equal((0, 2, 0), (none, installed, removed));
    }

    [Fact]
    public void FPGASelfTest()
    {
        Ok(CANFD_InstallIrq(0), CANFD_TrigTestFPGAFunc(0), CANFD_GetIrqStatus(0, out byte first));
        // The third read returns 0, so reading clears the status; after closing, the trigger
        // refuses with Inactive.
        Ok(CANFD_TrigTestFPGAFunc2(0), CANFD_GetIrqStatus(0, out byte second), CANFD_GetIrqStatus(0, out byte cleared), CANFD_CloseBoard(0));
        Assert.Equal((0x40, 0x80, 0, Inactive), (first, second, cleared, CANFD_TrigTestFPGAFunc2(0)));
    }
}
