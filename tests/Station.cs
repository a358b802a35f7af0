using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DCPUStation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DCPUStation.Tests
{
    /// <summary>
    /// Builds DCPU-16 words, writes them to files and starts Form1 on them as the command line does.
    /// </summary>
    public sealed class Station : IDisposable
    {
        public const int A = 0, B = 1, C = 2, X = 3, Y = 4, Z = 5, I = 6, J = 7;
        public const int NextWordAt = 0x1e, NextWord = 0x1f, PUSH = 0x18, PC = 0x1c, EX = 0x1d;
        public const UInt16 BRK = 0x40;

        public static int Lit(int n) { return 0x21 + n; }
        public static int At(int register) { return 0x08 + register; }
        public static UInt16 Op(int opcode, int b, int a) { return (UInt16)(opcode | b << 5 | a << 10); }
        public static UInt16 Special(int opcode, int a) { return (UInt16)(opcode << 5 | a << 10); }

        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public Form1 Form;

        public Station() { Directory.CreateDirectory(Folder); }

        public string Write(string name, IEnumerable<UInt16> words)
        {
            string path = Path.Combine(Folder, name);
            List<byte> bytes = new List<byte>();
            foreach (UInt16 w in words) { bytes.Add((byte)(w >> 8)); bytes.Add((byte)w); }
            File.WriteAllBytes(path, bytes.ToArray());
            return path;
        }

        public void Start(params string[] args)
        {
            Form = new Form1(args);
            Form.Show();
        }

        /// <summary>Clicks Run and runs the timer's run code until the machine stops.</summary>
        public void Run()
        {
            Form.RunButton.PerformClick();
            RunOn();
        }

        /// <summary>Runs the timer's run code until the machine stops.</summary>
        public void RunOn()
        {
            Assert.False(Form.Machine.bBreak);
            for (int i = 0; i < 1000 && !Form.Machine.bBreak; i++)
                Form.RunMachine();
            Assert.True(Form.Machine.bBreak, "the program did not stop");
        }

        /// <summary>One tick of the 16 ms timer: runs the machine if it is not stopped and draws.</summary>
        public void TimerTick()
        {
            typeof(Form1).GetMethod("RunTimer_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { null, EventArgs.Empty });
        }

        public UInt16 this[UInt32 address] { get { return Form.Machine.Memory[address]; } }

        public void Dispose()
        {
            if (Form != null) { Form.EmulationWindow.Close(); Form.Close(); Form.Dispose(); }
            Directory.Delete(Folder, true);
        }
    }
}
