/*
 * Runs one program through Station that chains ADX and SBX across three-word numbers, overflows
 * SBX and DVI, and shifts with ASR, then checks each result and the EX it left.
 */
using System;
using DCPUStation;
using Xunit;
using static DCPUStation.Tests.Station;

namespace DCPUStation.Tests
{
    public class CpuTests
    {
        [Fact]
        public void AdxSbxAsrAndDviSetEx()
        {
            // Lit(-1) encodes 0xFFFF. In the add, A = FFFF + 1 wraps to 0 with EX 1, so B = 1 + 1
            // + 1 = 3 with EX 0, and C = 1. In the subtract, X = 0 - 1 = FFFF with EX FFFF, so Y =
            // 5 - 1 - 1 = 3.
            UInt16[] words = {
                // C:B:A = 0001 0001 FFFF + 0000 0001 0001
                Op(1, A, Lit(-1)), Op(1, B, Lit(1)), Op(1, C, Lit(1)),
                Op(2, A, Lit(1)), Op(0x1a, B, Lit(1)), Op(0x1a, C, Lit(0)), Op(1, NextWordAt, EX), 0x1000,
                // Z:Y:X = 0001 0005 0000 - 0000 0001 0001
                Op(1, Z, Lit(1)), Op(1, Y, Lit(5)), Op(1, X, Lit(0)),
                Op(3, X, Lit(1)), Op(0x1b, Y, Lit(1)), Op(0x1b, Z, Lit(0)), Op(1, NextWordAt, EX), 0x1001,
                // FFFF - 0 + 1 overflows
                Op(1, I, Lit(-1)), Op(1, EX, Lit(1)), Op(0x1b, I, Lit(0)), Op(1, NextWordAt, EX), 0x1002,
                // 0x8000 DVI -1 overflows 16 bits
                Op(1, NextWordAt, NextWord), 0x8000, 0x1003, Op(7, NextWordAt, Lit(-1)), 0x1003, Op(1, NextWordAt, EX), 0x1004,
                Op(1, J, NextWord), 0x8001, Op(0x0e, J, Lit(1)),
                BRK };
            using (Station s = new Station())
            {
                s.Start(s.Write("p.bin", words));
                s.Run();
                Assert.Equal(new UInt16[] { 0x0000, 0x0003, 0x0001, 0 }, new[] { s[MachineState.A], s[MachineState.B], s[MachineState.C], s[0x1000] });
                Assert.Equal(new UInt16[] { 0xFFFF, 0x0003, 0x0001, 0 }, new[] { s[MachineState.X], s[MachineState.Y], s[MachineState.Z], s[0x1001] });
                Assert.Equal(new UInt16[] { 0x0000, 0x0001 }, new[] { s[MachineState.I], s[0x1002] });
                Assert.Equal(new UInt16[] { 0x8000, 0 }, new[] { s[0x1003], s[0x1004] });
                // ASR keeps the sign: 0x8001 >> 1 gives 0xC000, and the low bit shifted out lands
                // in EX as 0x8000.
                Assert.Equal(new UInt16[] { 0xC000, 0x8000 }, new[] { s[MachineState.J], s[MachineState.EX] });
            }
        }
    }
}
