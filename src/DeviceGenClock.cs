/*
 * Counts clock ticks against the machine's cycle counter and can raise an interrupt on each tick.
 * The machine sets the rate, reads the tick count or sets the interrupt message through
 * ReceiveInterrupt, which picks the command from register A. Run turns the cycles that have passed
 * into ticks. ReceiveInterrupt and Run share NbCyclesPerTick and NextTickAt, and setting a rate
 * moves NextTickAt to count from the current cycle.
 */
using System;
using System.Linq;

namespace DCPUStation
{
    public class DeviceGenClock : Device
    {
        bool bClockIsOn;
        ushort InterruptMessage;
        ushort Ticks;

        int NbCyclesPerTick;
        long NextTickAt;

        // Constructor
        public DeviceGenClock()
            : base()
        {
            // Board ID : 0x12d0b402
            // Board version : 1 (0x1)
            // Manufacturer : 0 ( 0x0)
            HardwareID = 0x12d0b402;
            Version = 1;
            Manufacturer = 0;

            // Integer division gives 1666 cycles per tick. The clock still stays off until a
            // nonzero rate is set, because bClockIsOn starts false.
            NbCyclesPerTick = 100000 / 60; // For 60fps
            NextTickAt = NbCyclesPerTick;
        }


        // Resetting the device
        public override void Reset(ref MachineState _Machine)
        {
            base.Reset(ref _Machine);
        }


        // Sending a interrupt at the machine
        public void SendInterrupt(MachineState _Machine)
        {
            // A message of 0 means interrupts are disabled.
            if (InterruptMessage != 0)
                _Machine.SendInterrupt(InterruptMessage);
        }


        // Receiving an interrupt from the machine
        public override int ReceiveInterrupt(MachineState _Machine)
        {
            switch (_Machine.Memory[MachineState.A])
            {
                    // 0 - SET_FREQ
                case 0:
                    if (_Machine.Memory[MachineState.B] == 0)
                        bClockIsOn = false;      // Setting the frequency to 0 will turn off the clock
                    else
                    {
                        // B divides 60 Hz. B=1 gives 60 Hz and 1666 cycles per tick, and B=60
                        // gives 1 Hz and 100000 cycles.
                        float FreqInHz = 60.0f / _Machine.Memory[MachineState.B];
                        NbCyclesPerTick = (int) (100000.0f / FreqInHz);
                        NextTickAt = _Machine.iNbCyclesSinceStart + NbCyclesPerTick;
                        bClockIsOn = true;
                    }
                    // The tick count restarts both when a rate is set and when the clock is turned
                    // off.
                    Ticks = 0;
                    break;

                    // 1 - READ_TICKS
                case 1:
                    _Machine.Memory[MachineState.C] = Ticks;
                    break;

                    // 2 - SET_INTERRUPT
                case 2:
                    InterruptMessage = _Machine.Memory[MachineState.B];
                    break;

                // Unknown commands change nothing but still return the same value.
                default:
                    return 4;
            }

            return 4;
        }


        public override void Run(ref MachineState _Machine, long CurrentTime)
        {
            if (bClockIsOn)
            {
                // The loop makes up for several missed periods when Run is called rarely. A tick
                // counts only once the cycle count has passed NextTickAt. Ticks is a ushort, so it
                // wraps after 65535.
                while (_Machine.iNbCyclesSinceStart > NextTickAt)
                {
                    Ticks++;

                    // Should we send an interrupt?
                    SendInterrupt(_Machine);

                    // Computing when the next tick will occur
                    NextTickAt += NbCyclesPerTick;
                }
            }
        }
    }
}
