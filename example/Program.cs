/*
 * Each driver call returns a status that Ok prints when nonzero; a port is initialised only if its
 * bit rate was accepted, and port 1 is read until a call fails.
 */
#:project ../src/pisocanfd_net.csproj
using static pisocanfd_net.PISOCANFD;

namespace pisocanfd_net;

// Lists the boards, then sends two frames from port 0 of board 0 to its port 1.
class Program
{
    /// <summary>
    /// Maps a DLC code to its payload length in bytes; for example, code 9 gives 12 and code 15
    /// gives 64.
    /// </summary>
    static int[] Length = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64 };

    static bool Ok(ushort status)
    {
        if (status != 0)
            Console.WriteLine($"refused: status {status}");
        return status == 0;
    }

    static void Main()
    {
        Ok(CANFD_TotalBoard(out byte boards));
        for (byte b = 0; b < boards; b++)
            if (Ok(CANFD_GetBoardInf(b, out _, out _, out _, out _, out _, out _, out byte id, out byte sw)))
                Console.WriteLine($"board {b}: ID {id}, switch {sw}");
        Ok(CANFD_ActiveBoard(0));
        for (byte port = 0; port < 2; port++)
            if (Ok(CANFD_SetBitRate(0, port, 500000, 2000000)))
                Ok(CANFD_Init(0, port));
        Ok(CANFD_SendCANMsg(0, 0, 0, 0x123, 0, 4, "ping"u8.ToArray()));
        // DLC 9 carries 12 bytes, which is exactly the length of this text.
        Ok(CANFD_SendCANMsg(0, 0, 1, 0x1ABCDEF, 1, 9, "CAN FD frame"u8.ToArray()));
        var data = new byte[64];
        // The loop ends on the first nonzero status, so it always prints one refusal at the end;
        // the timestamp joins the high and low halves.
        while (Ok(CANFD_RecvCANMsg(0, 1, out _, out uint id, out _, out byte dlc, data, out uint high, out uint low)))
            Console.WriteLine($"Id {id:X}, Dlc {dlc}, data {BitConverter.ToString(data, 0, Length[dlc])}, timestamp {(ulong)high << 32 | low} us");
        Ok(CANFD_CloseBoard(0));
    }
}
