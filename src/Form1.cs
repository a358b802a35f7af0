using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace DCPUStation
{
    /// <summary>
    /// Main window: owns the machine, its devices, the disk image and the emulation window, and
    /// runs the machine from a 16 ms timer while it is not stopped.
    /// </summary>
    public partial class Form1 : Form
    {
        public MachineState Machine;
        public DeviceGenKeyboard KeyboardDevice;
        public Form2 EmulationWindow;
        public int iConsoleNumber;
        public bool bPendingLoad;
        public bool bDiskActivity;
        public UInt16[] DiskImage;

        private DeviceLEM1802 ScreenDevice;
        private List<Device> DeviceList;

        // The program and its database read by Load..., applied at the next Reset.
        private UInt16[] PendingProgram;
        private ProgramDataBase PendingPDB;
        private ProgramDataBase PDB;

        public Form1(String[] args)
        {
            InitializeComponent();
            Machine = new MachineState(this);
            ScreenDevice = new DeviceLEM1802();
            KeyboardDevice = new DeviceGenKeyboard();
            DeviceList = new List<Device> { ScreenDevice, KeyboardDevice, new DeviceGenClock(), new DeviceHMD2043() };
            DiskImage = new UInt16[1440 * 512];
            EmulationWindow = new Form2(this);
            EmulationWindow.Show();

            if (args.Length > 0)
                LoadProgram(args[0]);
            ResetMachine();
            if (args.Length > 1)
                LoadDisk(args[1]);
        }

        public bool PDB_bIsCode(UInt16 address)
        {
            return PDB != null && PDB.PDB_bIsCode(address);
        }

        /// <summary>
        /// Reads a file as big-endian 16-bit words, at most iMaxWords of them.
        /// </summary>
        private static UInt16[] ReadWords(String FileName, Int32 iMaxWords)
        {
            byte[] Bytes = File.ReadAllBytes(FileName);
            UInt16[] Words = new UInt16[Math.Min(Bytes.Length / 2, iMaxWords)];
            for (Int32 i = 0; i < Words.Length; i++)
                Words[i] = (UInt16)((Bytes[2 * i] << 8) | Bytes[2 * i + 1]);
            return Words;
        }

        /// <summary>
        /// Reads the program, and the .pdb file beside it if there is one; both are applied at the
        /// next Reset.
        /// </summary>
        public void LoadProgram(String FileName)
        {
            PendingProgram = ReadWords(FileName, 0x10000);
            PendingPDB = null;
            String PDBFileName = Path.ChangeExtension(FileName, ".pdb");
            if (File.Exists(PDBFileName))
            {
                // One entry a line, numbers in hex: "code WORD MASK", "label NAME OFFSET" or
                // "data START END".
                PendingPDB = new ProgramDataBase();
                foreach (String Line in File.ReadAllLines(PDBFileName))
                {
                    String[] Fields = Line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (Fields.Length < 3)
                        continue;
                    switch (Fields[0])
                    {
                        case "code":
                            PendingPDB.Code.Add(Convert.ToUInt16(Fields[1], 16));
                            PendingPDB.CodeMask.Add(Convert.ToUInt16(Fields[2], 16));
                            break;
                        case "label":
                            PendingPDB.Symbols.Add(new PDB_Symbol { name = Fields[1], address = Convert.ToUInt16(Fields[2], 16) });
                            break;
                        case "data":
                            PendingPDB.DataSections.Add(new DataSection { StartAddress = Convert.ToUInt16(Fields[1], 16), EndAddress = Convert.ToUInt16(Fields[2], 16) });
                            break;
                    }
                }
            }
            bPendingLoad = true;
        }

        /// <summary>
        /// A shorter file leaves the rest of the disk zero; a longer one is cut at 1440 sectors.
        /// </summary>
        public void LoadDisk(String FileName)
        {
            UInt16[] Words = ReadWords(FileName, 1440 * 512);
            DiskImage = new UInt16[1440 * 512];
            Array.Copy(Words, DiskImage, Words.Length);
        }

        /// <summary>
        /// With a load pending, clears the machine and puts the program at address 0; else keeps
        /// RAM. The machine is left stopped.
        /// </summary>
        public void ResetMachine()
        {
            if (bPendingLoad)
            {
                Machine.HardReset();
                Array.Copy(PendingProgram, Machine.Memory, PendingProgram.Length);
                PDB = PendingPDB;
                if (PDB != null)
                    PDB.Locate(ref Machine);
                bPendingLoad = false;
            }
            else
                Machine.SoftReset();
            foreach (Device device in DeviceList)
                device.Reset(ref Machine);
            Machine.bBreak = true;
        }

        /// <summary>
        /// Runs one timer tick's worth of cycles, or less if the machine stops.
        /// </summary>
        public void RunMachine()
        {
            Int32 iCycles = 0;
            while (iCycles < 100000 / 60 && !Machine.bBreak)
            {
                Int32 iRes = Machine.Tick(false, ref DeviceList);
                if (iRes < 0)
                {
                    // Unknown instruction
                    Machine.bBreak = true;
                    break;
                }
                iCycles += iRes;
                foreach (Device device in DeviceList)
                    device.Run(ref Machine, DateTime.Now.Ticks);
                if (Machine.Memory[MachineState.PC] == Machine.iPCToBreakOn)
                {
                    Machine.iPCToBreakOn = 0x100000;
                    Machine.bBreak = true;
                }
            }
        }

        /// <summary>
        /// Runs one instruction and the devices once. After a JSR stepped over, the machine is left
        /// running, and the timer's run code stops it when PC reaches iPCToBreakOn.
        /// </summary>
        private void StepMachine(Boolean bStepOver)
        {
            Machine.bBreak = false;
            Machine.Tick(bStepOver, ref DeviceList);
            foreach (Device device in DeviceList)
                device.Run(ref Machine, DateTime.Now.Ticks);
            if (!bStepOver || Machine.iPCToBreakOn == 0x100000)
                Machine.bBreak = true;
        }

        private void UpdateRegisterView()
        {
            UInt16[] M = Machine.Memory;
            String sView = String.Format("A {0:X4}  B {1:X4}  C {2:X4}  X {3:X4}  Y {4:X4}  Z {5:X4}  I {6:X4}  J {7:X4}",
                M[MachineState.A], M[MachineState.B], M[MachineState.C], M[MachineState.X],
                M[MachineState.Y], M[MachineState.Z], M[MachineState.I], M[MachineState.J]);
            sView += Environment.NewLine + String.Format("PC {0:X4}  SP {1:X4}  EX {2:X4}  IA {3:X4}  Cycles {4}  {5}",
                M[MachineState.PC], M[MachineState.SP], M[MachineState.EX], M[MachineState.IA],
                Machine.iNbCyclesSinceStart, Machine.bBreak ? "Stopped" : "Running");
            sView += Environment.NewLine + "Breakpoints:";
            foreach (UInt16 address in Machine.BreakPoints)
                sView += String.Format(" {0:X4}", address);
            if (PDB != null && PDB.bIsALabel(M[MachineState.PC]))
                sView += Environment.NewLine + "Label: " + PDB.GetLabel(M[MachineState.PC]);
            RegisterLabel.Text = sView;
        }

        private void RunTimer_Tick(object sender, EventArgs e)
        {
            if (!Machine.bBreak)
                RunMachine();
            UpdateRegisterView();
            if (!EmulationWindow.bClosed)
                EmulationWindow.UpdateScreen(ref Machine, this, ref ScreenDevice);
        }

        private void LoadButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog Dialog = new OpenFileDialog();
            if (Dialog.ShowDialog() == DialogResult.OK)
                LoadProgram(Dialog.FileName);
        }

        private void DiskButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog Dialog = new OpenFileDialog();
            if (Dialog.ShowDialog() == DialogResult.OK)
                LoadDisk(Dialog.FileName);
        }

        private void ResetButton_Click(object sender, EventArgs e)
        {
            ResetMachine();
        }

        private void RunButton_Click(object sender, EventArgs e)
        {
            if (EmulationWindow.bClosed)
            {
                EmulationWindow = new Form2(this);
                EmulationWindow.Show();
            }
            Machine.bBreak = false;
        }

        private void BreakButton_Click(object sender, EventArgs e)
        {
            Machine.bBreak = true;
        }

        private void StepButton_Click(object sender, EventArgs e)
        {
            StepMachine(false);
        }

        private void StepOverButton_Click(object sender, EventArgs e)
        {
            StepMachine(true);
        }

        private void BreakpointButton_Click(object sender, EventArgs e)
        {
            UInt16 address;
            if (UInt16.TryParse(BreakpointBox.Text, NumberStyles.HexNumber, null, out address))
                Machine.ToggleBreak(address);
        }
    }
}
