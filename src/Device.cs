/*
 * Base for emulated hardware: HWQ answers with the identity fields split into 16-bit register
 * words, and the other hooks do nothing until a subclass overrides them.
 */
using System;

namespace DCPUStation
{
    public class Device
    {
        public UInt32 HardwareID;
        public UInt16 Version;
        public UInt32 Manufacturer;

        public Device()
        {
        }


        public virtual Int32 ReceiveInterrupt(MachineState _Machine)
        {
            return 0;
        }

        public virtual Int32 ReceiveHWQ(MachineState _Machine)
        {
            // Each 32-bit value goes low word first: Manufacturer to X then Y, HardwareID to A
            // then B.
            _Machine.Memory[MachineState.X] = (UInt16)(Manufacturer & 0xFFFF);
            _Machine.Memory[MachineState.Y] = (UInt16)(Manufacturer >> 16);
            _Machine.Memory[MachineState.A] = (UInt16)(HardwareID & 0xFFFF);
            _Machine.Memory[MachineState.B] = (UInt16)(HardwareID >> 16);
            _Machine.Memory[MachineState.C] = Version;
            return 4;
        }

        public virtual void Reset(ref MachineState _Machine)
        {
            
        }

        public virtual void Run(ref MachineState _Machine, Int64 CurrentTime)
        {
            
        }
        
    }
}
