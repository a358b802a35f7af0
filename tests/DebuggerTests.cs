/*
 * Presses Form1's debugger buttons as a user would and checks the machine after each: single step,
 * step over a JSR, hex breakpoints typed into the text box, and the register view with its label
 * line from a .pdb file.
 */
using System;
using System.IO;
using DCPUStation;
using Xunit;
using static DCPUStation.Tests.Station;

namespace DCPUStation.Tests
{
    public class DebuggerTests
    {
        /// <summary>
        /// Station's A, B and C are operand codes for encoding instructions; these are the register
        /// indexes in Memory that the Station indexer reads.
        /// </summary>
        const UInt32 RegA = MachineState.A, RegB = MachineState.B, RegC = MachineState.C, RegPC = MachineState.PC;

        [Fact]
        public void StepRunsExactlyOneInstruction()
        {
            using (Station s = new Station())
            {
                s.Start(s.Write("p.bin", new[] { Op(1, A, Lit(1)), Op(1, B, Lit(2)), BRK }));
                // ResetMachine left the machine stopped, so only the step advances it: one
                // instruction, with A set and B untouched.
                s.Form.StepButton.PerformClick();
                Assert.True(s.Form.Machine.bBreak);
                Assert.Equal(1, s[RegA]);
                Assert.Equal(0, s[RegB]);
                Assert.Equal(1, s[RegPC]);
            }
        }

        [Fact]
        public void StepOverJsrRunsTheSubroutineAndStopsAfterIt()
        {
            // 0: JSR 4; 1: SET B, 2; 2: BRK; 4: SET A, 1; 5: SET PC, POP
            UInt16[] words = { Special(1, Lit(4)), Op(1, B, Lit(2)), BRK, 0, Op(1, A, Lit(1)), Op(1, PC, PUSH) };
            using (Station s = new Station())
            {
                s.Start(s.Write("p.bin", words));
                // Stepping over the JSR at 0 leaves the machine running with the stop set at the
                // return address 1; RunOn runs the subroutine until PC reaches 1, which puts back
                // 0x100000.
                s.Form.StepOverButton.PerformClick();
                Assert.Equal(1, s.Form.Machine.iPCToBreakOn);
                s.RunOn();
                Assert.Equal(1, s[RegA]);
                Assert.Equal(0, s[RegB]);
                Assert.Equal(1, s[RegPC]);
                Assert.Equal(0x100000, s.Form.Machine.iPCToBreakOn);

                // With no JSR, iPCToBreakOn stays 0x100000, so Step over stops after one
                // instruction like Step.
                s.Form.StepOverButton.PerformClick();
                Assert.True(s.Form.Machine.bBreak);
                Assert.Equal(2, s[RegB]);
            }
        }

        [Fact]
        public void BreakpointFromTheTextBoxStopsARunAndToggles()
        {
            using (Station s = new Station())
            {
                s.Start(s.Write("p.bin", new[] { Op(1, A, Lit(1)), Op(1, B, Lit(2)), Op(1, C, Lit(3)), BRK }));
                // Empty or non-hex text fails TryParse and is ignored, so only "2" adds a
                // breakpoint.
                foreach (string text in new[] { "", "xyz", "2" })
                {
                    s.Form.BreakpointBox.Text = text;
                    s.Form.BreakpointButton.PerformClick();
                }
                Assert.Equal(new UInt16[] { 2 }, s.Form.Machine.BreakPoints);
                s.Run();
                Assert.Equal(2, s[RegPC]);
                Assert.Equal(2, s[RegB]);
                Assert.Equal(0, s[RegC]);

                // The box still holds 2, so this click removes that breakpoint.
                s.Form.BreakpointButton.PerformClick();
                Assert.Empty(s.Form.Machine.BreakPoints);
            }
        }

        [Fact]
        public void RegisterViewShowsRegistersAndTheLabelAtPC()
        {
            UInt16[] words = { Op(1, A, NextWord), 0x1234, BRK };
            using (Station s = new Station())
            {
                string program = s.Write("p.bin", words);
                File.WriteAllLines(Path.ChangeExtension(program, ".pdb"), new[] {
                    "code " + words[0].ToString("X") + " FFFF", "code 1234 FFFF", "code 40 FFFF", "label start 0", "label done 2" });
                s.Start(program);
                // The step runs the two-word SET A, 0x1234, leaving PC at 2 where the label done
                // sits; the tick only redraws, as the machine is stopped.
                s.Form.StepButton.PerformClick();
                s.TimerTick();
                Assert.Contains("A 1234", s.Form.RegisterLabel.Text);
                Assert.Contains("PC 0002", s.Form.RegisterLabel.Text);
                Assert.Contains("Label: done", s.Form.RegisterLabel.Text);
            }
        }
    }
}
