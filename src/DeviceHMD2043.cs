/*
 * Emulates a floppy drive driven by HWI: A selects a command, B, C and X carry its arguments, and
 * results come back in registers. Sector reads copy 512-word sectors from Parent.DiskImage into
 * RAM. They also return extra cycles for head travel and transfer, which HWI adds to the
 * instruction cost. Reset puts the flags, interrupt settings, error and head position back to
 * their constructor values.
 */
using System;

namespace DCPUStation
{
    /// <summary>
    /// Floppy drive device: 1440 sectors of 512 words each, a movable head with a seek-time model,
    /// and reads from Parent.DiskImage.
    /// </summary>
    public class DeviceHMD2043 : Device
    {
        // Error codes
        public UInt16 LastError;

        public const UInt16 Error_None = 0x0000;
        public const UInt16 Error_NoMedia = 0x0001;
        public const UInt16 Error_InvalidSector = 0x0002;
        public const UInt16 Error_Pending = 3;

        public UInt16 DeviceFlags;

        // Interrupt Type values
        public UInt16 InterruptType;
        public UInt16 InterruptMessage;

        /// <summary>
        /// Folded head position in 0..719. It is kept across reads, so each seek is priced from
        /// where the last one ended.
        /// </summary>
        public Int32 CurrentHeadPlacement;
 

        public DeviceHMD2043()
        {
            HardwareID = 0x74FA4CAE;
            Version = 0x07C2;
            Manufacturer = 0x21544948;
            InterruptMessage = 0xFFFF;
        }

        public override void Reset(ref MachineState _Machine)
        {
            base.Reset (ref _Machine);
            
            LastError = 0;
                
            DeviceFlags = 0;
            InterruptType = 0;
            InterruptMessage = 0xffff;
            CurrentHeadPlacement = 0;
        }

        public Int32 SeekToSector(Int32 sector)
        {
            Int32 NewHeadPlacement = sector;

            // Sectors from 720 up fold back onto the same positions, so 720 sits with 719 and 1439
            // with 0, keeping the head within 0..719.
            if(NewHeadPlacement >= 720)
            {
                NewHeadPlacement = 1439 - NewHeadPlacement;
            }

            // Integer steps run left to right, so a move of 1 costs 100/18=5, then *200=1000, then
            // /39=25 cycles. A move of 18 costs 512, and the largest move, 719, costs 20482.
            Int32 SeekCost = Math.Abs(NewHeadPlacement - CurrentHeadPlacement)*100/18*200/39;

            CurrentHeadPlacement = NewHeadPlacement;
            return SeekCost;
        }
        
        public override Int32 ReceiveInterrupt(MachineState _Machine)
        {
            Int32 iCycles = 0;
            switch (_Machine.Memory[MachineState.A])
            {
                case 0x0000:                //POLL
                    _Machine.Memory[MachineState.B] = 0x0001;
                    break;
                case 0x0001:                //READ_INFO
                    _Machine.Memory[MachineState.B] = 512;
                    // B was set to 512 just above, so C becomes 512*720*2/512 = 1440.
                    _Machine.Memory[MachineState.C] = (UInt16)(512 * 720 * 2 / _Machine.Memory[MachineState.B]);
                    _Machine.Memory[MachineState.X] = 0;
                    break;
                case 0x0002:                //READ_FLAGS
                    _Machine.Memory[MachineState.B] = DeviceFlags;
                    break;
                case 0x0003:                //WRITE_FLAGS
                    DeviceFlags = _Machine.Memory[MachineState.B];
                    break;
                case 0x0004:                //READ_INT
                    _Machine.Memory[MachineState.B] = InterruptType;
                    break;
                case 0x0005:                //READ_INT_MESG
                    // Takes the message from B; nothing is written back to the registers.
                    InterruptMessage = _Machine.Memory[MachineState.B];
                    break;
                case 0x0010:                //READ_SECTOR
                    {
                        // A is set to the error code: a read that starts or ends past the 1440
                        // sectors reads nothing and reports an invalid sector.
                        LastError = (_Machine.Memory[MachineState.B] >= 1440 || _Machine.Memory[MachineState.B] + _Machine.Memory[MachineState.C] > 1440) ? Error_InvalidSector : Error_None;
                        _Machine.Memory[MachineState.A] = LastError;
                        if (LastError != Error_None)
                            break;
                        // The head moves and its cost is charged even when C is 0 and no words are
                        // copied.
                        iCycles += SeekToSector(_Machine.Memory[MachineState.B]);
                        // Copies C sectors starting at disk word B*512. The destination wraps with
                        // & 0xFFFF, so B=2, C=1, X=0xFF00 puts disk words 1024..1535 at
                        // 0xFF00..0xFFFF and then 0x0000..0x00FF, never reaching register words.
                        for (Int32 i = 0; i < 512 * _Machine.Memory[MachineState.C]; i++)
                        {
                            _Machine.Memory[(_Machine.Memory[MachineState.X] + i) & 0xFFFF] = _Machine.Parent.DiskImage[i + _Machine.Memory[MachineState.B] * 512];
                        }
                        // Transfer costs 1111 cycles per sector, so the total returned is 4 + seek
                        // + 1111*C.
                        iCycles += 1111 * _Machine.Memory[MachineState.C];
                        _Machine.Parent.bDiskActivity = true;
                        break;
                    }
                case 0xffff:                //HARD_RESET
                    _Machine.Memory[MachineState.B] = 0x7FFF;
                    break;
                default:
                    // Unknown commands change nothing and cost only the base 4 cycles.
                    return 4;
            }
            return 4 + iCycles;
        }

        public override void Run(ref MachineState _Machine, Int64 CurrentTime)
        {
        }  
    }
}
