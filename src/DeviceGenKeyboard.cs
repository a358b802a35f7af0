/*
 * Buffers keys pushed in by AddKey and hands them to the machine oldest first through
 * ReceiveInterrupt, which picks the command from register A and returns results in C. Each added
 * key raises an interrupt if a nonzero message is set. Run does nothing, so the device acts only
 * when AddKey is called or the machine sends an interrupt.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DCPUStation
{
    public class DeviceGenKeyboard : Device
    {
        List<ushort> KeyBuffer;
        ushort InterruptMessage;

        // Constructor
        public DeviceGenKeyboard()
            : base()
        {
            // Board ID : 0x30cf7406
            // Board version : 1 (0x1)
            // Manufacturer : 0 (0x0)
            HardwareID = 0x30cf7406;
            Version = 1;
            Manufacturer = 0;

            // Initialize the buffer
            KeyBuffer = new List<ushort>();
        }


        // Resetting the device
        public override void Reset(ref MachineState _Machine)
        {
            base.Reset(ref _Machine);
        }


        // Sending a interrupt at the machine
        public void SendInterrupt(MachineState _Machine)
        {
            if (InterruptMessage != 0)
                _Machine.SendInterrupt(InterruptMessage);
        }


        // Adding a key pressed in the buffer
        public void AddKey(MachineState _Machine, ushort Key)
        {
            // The buffer has no size limit, and the key is queued even when interrupts are off.
            KeyBuffer.Add(Key);
            SendInterrupt(_Machine);
        }



        // Receiving an interrupt from the machine
        public override int ReceiveInterrupt(MachineState _Machine)
        {
            // Register A holds the command, B the argument and C the result.
            switch (_Machine.Memory[MachineState.A])
            {
                    // 0 - CLEAR_KEYS
                case 0:
                    KeyBuffer.Clear();
                    break;

                    // 1 - NEXT_KEY
                case 1:
                    // An empty buffer reports 0 as the next key.
                    if (KeyBuffer.Count == 0)
                        _Machine.Memory[MachineState.C] = 0;
                    else
                    {
                        _Machine.Memory[MachineState.C] = KeyBuffer[0];
                        // Removing index 0 keeps the order first in, first out.
                        KeyBuffer.RemoveAt(0);
                    }
                    break;

                    // 2 - CHECK_KEY
                case 2:
                    // Without an emulation window, C keeps its previous value.
                    if (_Machine.Parent.EmulationWindow != null)
                        _Machine.Memory[MachineState.C] = _Machine.Parent.EmulationWindow.GetKeyPressedState(_Machine.Memory[MachineState.B]);
                    break;

                    // 3 - SET_INTERRUPT
                case 3:
                    // Turning interrupts on while keys are already waiting sends one interrupt
                    // right away, so the queued keys are signalled.
                    bool bWasInterruptDisabled = (InterruptMessage == 0);
                    InterruptMessage = _Machine.Memory[MachineState.B];
                    if (bWasInterruptDisabled && InterruptMessage != 0 && KeyBuffer.Count != 0)
                        SendInterrupt(_Machine);
                    break;

                default:
                    return 4;
            }

            return 4;
        }


        public override void Run(ref MachineState _Machine, long CurrentTime)
        {
        }
    }
}
