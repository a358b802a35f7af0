/*
 * Runs small DCPU-16 programs end to end through Form1, started as the command line would start
 * them, and checks registers and memory afterwards. The cases cover BRK and unknown instructions,
 * the screen, keyboard, clock and disk devices reached through HWI, device enumeration, queued
 * interrupts, soft reset against a pending load, writes into code recorded in a .pdb file, and
 * reopening the emulation window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DCPUStation;
using Xunit;
using static DCPUStation.Tests.Station;

namespace DCPUStation.Tests
{
    public class StationTests
    {
        /// <summary>
        /// Register indexes in Memory for the Station indexer, distinct from Station's operand
        /// codes of the same names.
        /// </summary>
        const UInt32 RegA = MachineState.A, RegB = MachineState.B, RegC = MachineState.C, RegX = MachineState.X;
        const UInt32 RegJ = MachineState.J, RegPC = MachineState.PC, RegSP = MachineState.SP;

        /// <summary>The main code, then zeros up to 0x40, then the interrupt handler.</summary>
        static List<UInt16> WithHandler(UInt16[] main, params UInt16[] handler)
        {
            List<UInt16> words = new List<UInt16>(main);
            while (words.Count < 0x40) words.Add(0);
            // Padding stops at 0x40, so the handler starts at 0x40 where the tests' IAS points; a
            // main of 0x40 words or more would shift it.
            words.AddRange(handler);
            return words;
        }

        [Fact]
        public void ProgramComputesAndStopsAtBrk()
        {
            using (Station s = new Station())
            {
                // 5 * 6 + 2 gives 32; BRK at address 3 stops with PC at 4, so the SET B after it
                // never runs.
                s.Start(s.Write("p.bin", new[] { Op(1, A, Lit(5)), Op(4, A, Lit(6)), Op(2, A, Lit(2)), BRK, Op(1, B, Lit(1)) }));
                s.Run();
                Assert.Equal(32, s[RegA]);
                Assert.Equal(0, s[RegB]);
                Assert.Equal(4, s[RegPC]);
            }
        }

        [Fact]
        public void UnknownInstructionStopsTheRun()
        {
            using (Station s = new Station())
            {
                // The zero word at 1 is no known instruction, so Tick returns a negative count and
                // RunMachine stops with PC at 2, before the SET B.
                s.Start(s.Write("p.bin", new[] { Op(1, A, Lit(1)), (UInt16)0, Op(1, B, Lit(1)) }));
                s.Run();
                Assert.Equal(2, s[RegPC]);
                Assert.Equal(0, s[RegB]);
            }
        }

        [Fact]
        public void ScreenMappedByHwiIsDrawnInTheEmulationWindow()
        {
            using (Station s = new Station())
            {
                // HWI 0 with A = 0 and B = 0x8000 maps the screen onto 0x8000, and the word stored
                // there fills the first cell.
                s.Start(s.Write("p.bin", new[] { Op(1, A, Lit(0)), Op(1, B, NextWord), (UInt16)0x8000, Special(0x12, Lit(0)),
                    Op(1, NextWordAt, NextWord), (UInt16)0xF048, (UInt16)0x8000, BRK }));
                s.Run();
                // Run stopped at BRK, so this tick only draws, into Form2's private off-screen
                // bitmap read here by reflection.
                s.TimerTick();
                Bitmap frame = (Bitmap)typeof(Form2).GetField("offScreenBmp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.Form.EmulationWindow);
                // 'H' in white on black: its first column is lit on rows 0..6 of cell (0, 0).
                Assert.Equal(Color.White.ToArgb(), frame.GetPixel(4, 8).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), frame.GetPixel(4, 15).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), frame.GetPixel(0, 0).ToArgb());
            }
        }

        [Fact]
        public void KeysAreReadInOrderThroughTheKeyboardInterrupt()
        {
            UInt16[] main = { Special(0x0a, NextWord), 0x40, Op(1, I, NextWord), 0x3000, Op(1, A, Lit(3)), Op(1, B, Lit(7)), Special(0x12, Lit(1)),
                Op(0x13, I, NextWord), 0x3004, Op(1, PC, Lit(7)), BRK };
            // Keeps the message, then reads keys into [I] until the buffer is empty.
            UInt16[] handler = { Op(1, NextWordAt, A), 0x2000, Op(1, A, Lit(1)), Special(0x12, Lit(1)), Op(0x12, C, Lit(0)), Special(0x0b, Lit(0)),
                Op(1, At(I), C), Op(2, I, Lit(1)), Op(1, PC, NextWord), 0x42 };
            using (Station s = new Station())
            {
                s.Start(s.Write("p.bin", WithHandler(main, handler)));
                foreach (char key in "abc")
                    s.Form.EmulationWindow.AddKeyToBuffer(key);
                // Shift+1 types '!' alone, not the digit too.
                typeof(Form2).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(s.Form.EmulationWindow, new object[] { new KeyEventArgs(Keys.D1 | Keys.Shift) });
                typeof(Form2).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(s.Form.EmulationWindow, new object[] { new KeyPressEventArgs('!') });
                s.Run();
                // Each handler pass reads keys with HWI A = 1 into C until C is 0, then RFI; 0x42
                // is its read step. The empty read stores nothing, so 0x3004 stays 0.
                Assert.Equal(new UInt16[] { 'a', 'b', 'c', '!', 0 }, new[] { s[0x3000], s[0x3001], s[0x3002], s[0x3003], s[0x3004] });
                Assert.Equal(7, s[0x2000]);
                Assert.Equal(11, s[RegPC]);
            }
        }

        [Fact]
        public void ClockTicksAreCountedAndInterrupt()
        {
            // The clock is set with A = 0 and B = 1, then A = 2 turns on its interrupts with
            // message 9; the loop at 8 waits for J to reach 3, and A = 1 reads the tick count into
            // C.
            UInt16[] main = { Special(0x0a, NextWord), 0x40, Op(1, A, Lit(0)), Op(1, B, Lit(1)), Special(0x12, Lit(2)),
                Op(1, A, Lit(2)), Op(1, B, Lit(9)), Special(0x12, Lit(2)),
                Op(0x13, J, Lit(3)), Op(1, PC, Lit(8)), Op(1, A, Lit(1)), Special(0x12, Lit(2)), BRK };
            // Opcode 2 is ADD: each interrupt adds one to J and stores the message from A.
            UInt16[] handler = { Op(2, J, Lit(1)), Op(1, NextWordAt, A), 0x2000, Special(0x0b, Lit(0)) };
            using (Station s = new Station())
            {
                s.Start(s.Write("p.bin", WithHandler(main, handler)));
                s.Run();
                Assert.Equal(3, s[RegJ]);
                Assert.Equal(3, s[RegC]);
                Assert.Equal(9, s[0x2000]);
            }
        }

        [Fact]
        public void HwnAndHwqListTheFourDevices()
        {
            // HWN puts the device count in Z; each HWQ d leaves the id split into A, the low word,
            // and B, the high word, stored at 0x2000 + 2d and 0x2001 + 2d.
            List<UInt16> words = new List<UInt16> { Special(0x10, Z) };
            for (int d = 0; d < 4; d++)
                words.AddRange(new[] { Special(0x11, Lit(d)), Op(1, NextWordAt, A), (UInt16)(0x2000 + 2 * d), Op(1, NextWordAt, B), (UInt16)(0x2001 + 2 * d) });
            words.Add(BRK);
            using (Station s = new Station())
            {
                s.Start(s.Write("p.bin", words));
                s.Run();
                Assert.Equal(4, s[MachineState.Z]);
                // Expected in DeviceList order: screen, keyboard, clock, disk.
                UInt32[] ids = { 0x7349F615, 0x30cf7406, 0x12d0b402, 0x74FA4CAE };
                for (int d = 0; d < 4; d++)
                    Assert.Equal(ids[d], (UInt32)(s[(UInt32)(0x2000 + 2 * d)] | s[(UInt32)(0x2001 + 2 * d)] << 16));
            }
        }

        [Fact]
        public void DiskSectorIsReadIntoRam()
        {
            // Only sector 2 holds data; LoadDisk pads the three-sector file with zeros to 1440
            // sectors.
            UInt16[] disk = new UInt16[3 * 512];
            for (int i = 0; i < 512; i++)
                disk[2 * 512 + i] = (UInt16)(0x100 + i);
            using (Station s = new Station())
            {
                // The second read runs past the last sector: it reads nothing and sets A to 2.
                s.Start(s.Write("p.bin", new[] { Op(1, A, Lit(16)), Op(1, B, Lit(2)), Op(1, C, Lit(1)), Op(1, X, NextWord), (UInt16)0x4000,
                    Special(0x12, Lit(3)), Op(1, Y, A), Op(1, A, Lit(16)), Op(1, B, NextWord), (UInt16)1439, Op(1, C, Lit(2)), Special(0x12, Lit(3)), BRK }), s.Write("disk.img", disk));
                s.Run();
                for (int i = 0; i < 512; i++)
                    Assert.Equal(0x100 + i, s[(UInt32)(0x4000 + i)]);
                // The one-sector read fills 0x4000..0x41FF and stops there; Y keeps its result
                // code 0.
                Assert.Equal(0, s[0x4200]);
                Assert.Equal(new UInt16[] { 0, 2 }, new[] { s[MachineState.Y], s[RegA] });
                Assert.True(s.Form.bDiskActivity);
            }
        }

        [Fact]
        public void DiskFileLongerThanTheDiskIsCut()
        {
            using (Station s = new Station())
            {
                s.Start();
                // ReadWords stops at 1440 * 512 words, so the ten extra words are dropped.
                s.Form.LoadDisk(s.Write("disk.img", new UInt16[1440 * 512 + 10]));
                Assert.Equal(1440 * 512, s.Form.DiskImage.Length);
            }
        }

        [Fact]
        public void QueuedInterruptsRunInOrderAfterIaq0()
        {
            // IAQ 1 queues INT 5 and INT 6, so X copies J while it is still 0; after IAQ 0 the
            // handler runs twice in order, storing A into 0x3000 + J, and A and SP come back as
            // before.
            UInt16[] main = { Op(1, A, NextWord), 0x77, Special(0x0a, NextWord), 0x40, Special(0x0c, Lit(1)), Special(0x08, Lit(5)), Special(0x08, Lit(6)),
                Op(1, X, J), Special(0x0c, Lit(0)), BRK };
            UInt16[] handler = { Op(1, 0x10 + J, A), 0x3000, Op(2, J, Lit(1)), Special(0x0b, Lit(0)) };
            using (Station s = new Station())
            {
                s.Start(s.Write("p.bin", WithHandler(main, handler)));
                s.Run();
                Assert.Equal(0, s[RegX]);
                Assert.Equal(2, s[RegJ]);
                Assert.Equal(new UInt16[] { 5, 6 }, new[] { s[0x3000], s[0x3001] });
                Assert.Equal(0x77, s[RegA]);
                Assert.Equal(0, s[RegSP]);
            }
        }

        [Fact]
        public void SoftResetKeepsRamAndPendingLoadIsAppliedAtReset()
        {
            using (Station s = new Station())
            {
                UInt16 first = Op(1, NextWordAt, NextWord);
                s.Start(s.Write("p1.bin", new[] { first, (UInt16)0x1234, (UInt16)0x2000, Op(1, A, Lit(5)), BRK }));
                s.Run();
                // No load is pending, so Reset is a soft reset: registers go to 0 but RAM at
                // 0x2000 stays.
                s.Form.ResetButton.PerformClick();
                Assert.True(s.Form.Machine.bBreak);
                Assert.Equal(0, s[RegA]);
                Assert.Equal(0, s[RegPC]);
                Assert.Equal(0x1234, s[0x2000]);

                // Loading only queues p2; RAM keeps p1 until the next Reset clears it and copies
                // p2 in.
                s.Form.LoadProgram(s.Write("p2.bin", new[] { Op(1, B, Lit(7)), BRK }));
                Assert.True(s.Form.bPendingLoad);
                Assert.Equal(first, s[0]);
                s.Form.ResetButton.PerformClick();
                Assert.False(s.Form.bPendingLoad);
                Assert.Equal(0, s[0x2000]);
                s.Run();
                Assert.Equal(7, s[RegB]);
            }
        }

        [Fact]
        public void WriteOverLocatedCodeStopsTheRun()
        {
            UInt16[] words = { Op(1, NextWordAt, Lit(5)), 6, Op(1, NextWordAt, Lit(9)), 5, BRK, Op(1, B, Lit(2)), 0 };
            using (Station s = new Station())
            {
                string program = s.Write("p.bin", words);
                // Every word is recorded as code with its value; word 6 alone gets mask 0 and lies
                // in the data section 6..7.
                List<string> pdb = new List<string> { "label start 0", "data 6 7" };
                for (int i = 0; i < words.Length; i++)
                    pdb.Add(string.Format("code {0:X} {1}", words[i], i == 6 ? "0" : "FFFF"));
                File.WriteAllLines(Path.ChangeExtension(program, ".pdb"), pdb);
                s.Start(program);
                s.Run();
                // The data word (mask 0) takes the write; the code word stops the run before BRK.
                Assert.Equal(5, s[6]);
                Assert.Equal(9, s[5]);
                Assert.Equal(4, s[RegPC]);
            }
        }

        [Fact]
        public void RunReopensAClosedEmulationWindow()
        {
            using (Station s = new Station())
            {
                s.Start();
                Form2 first = s.Form.EmulationWindow;
                first.Close();
                Assert.True(first.bClosed);
                // Closing sets bClosed; Run then builds and shows a new Form2.
                s.Form.RunButton.PerformClick();
                Assert.NotSame(first, s.Form.EmulationWindow);
                Assert.False(s.Form.EmulationWindow.bClosed);
            }
        }
    }
}
