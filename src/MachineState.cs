/*
 * Emulates a 16-bit CPU whose 64K words of RAM and 12 registers share one Memory array, with the
 * registers at 0x10000 just past RAM. Tick fetches the word at PC and splits it into opcode and
 * operand fields. DecodeParam turns each operand into either a Memory index or a value tagged with
 * LitteralFlag, and a handler then reads through EVAL and writes through ASSIGN. Handlers return
 * cycle counts, and conditional ones set iSkipNext, after which Tick steps over the following
 * instruction. Interrupts enter through SendInterrupt, and queued ones are delivered at most one
 * per Tick by HandlePendingInterrupts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DCPUStation
{   
    public class MachineState
    {
        //Registry addresses
        public const UInt32 A = 0x00010000;
        public const UInt32 B = 0x00010001;
        public const UInt32 C = 0x00010002;
        public const UInt32 X = 0x00010003;
        public const UInt32 Y = 0x00010004;
        public const UInt32 Z = 0x00010005;
        public const UInt32 I = 0x00010006;
        public const UInt32 J = 0x00010007;
        public const UInt32 EX = 0x00010008;
        public const UInt32 SP = 0x00010009;
        public const UInt32 PC = 0x0001000A;
        public const UInt32 IA = 0x0001000B;
        /// <summary>
        /// Bit 28 lies above any Memory index and marks an operand as a literal value: EVAL returns
        /// its low 16 bits and ASSIGN drops writes to it. The register constants above give A..IA
        /// the indices 0x10000..0x1000B.
        /// </summary>
        public const UInt32 LitteralFlag = 0x10000000;
        
        /// <summary>
        /// Indices 0..0xFFFF are RAM and 0x10000..0x1000B hold the registers, so one index reaches
        /// either; the constructor sizes the array to 0x10000 + 12.
        /// </summary>
        public UInt16[] Memory;

        /// <summary>
        /// Set by BRK, by a breakpoint at the new PC, and by ASSIGN on watched RAM writes. While it
        /// is set, Tick holds back queued interrupts and SendInterrupt queues new ones; within this
        /// class only the resets clear it.
        /// </summary>
        public bool bBreak;
        /// <summary>
        /// Set by Tick to the return address when stepping over a JSR. The resets use 0x100000,
        /// which no 16-bit PC can equal.
        /// </summary>
        public int iPCToBreakOn;

        /// <summary>
        /// ASSIGN calls PDB_bIsCode on it, and devices read DiskImage from it; the constructor
        /// takes it.
        /// </summary>
        public Form1 Parent;

        //State values
        public Int32 iSkipNext;
        /// <summary>
        /// Cycles added by DecodeParam for operands that read a next word; Tick zeroes it at the
        /// start of each instruction.
        /// </summary>
        public Int32 iDecodeCycles;
        /// <summary>
        /// Running total of Tick results; BRK and unknown opcodes return before adding to it.
        /// </summary>
        public Int64 iNbCyclesSinceStart;
        /// <summary>
        /// While true, SendInterrupt queues messages and HandlePendingInterrupts delivers none.
        /// TriggerInterrupt sets it, RFI clears it, and IAQ sets it either way.
        /// </summary>
        public bool bInterruptQueueingEnabled;
        /// <summary>
        /// FIFO of waiting messages; HandlePendingInterrupts takes from index 0.
        /// </summary>
        public List<UInt16> InterruptQueue;

        /// <summary>
        /// Addresses that stop execution when PC reaches them after a Tick, or when ASSIGN writes
        /// RAM there.
        /// </summary>
        public List<UInt16> BreakPoints;

        /// <summary>
        /// Removes the address if found and adds it otherwise, so repeated calls alternate between
        /// set and cleared.
        /// </summary>
        public void ToggleBreak(UInt16 _address)
        {
            for (int i = 0; i < BreakPoints.Count; i++)
            {
                if (BreakPoints[i] == _address)
                {
                    BreakPoints.RemoveAt(i);
                    return;
                }
            }
            BreakPoints.Add(_address);
        }

        /// <summary>
        /// Linear scan, run by Tick once per instruction and by ASSIGN on each RAM write.
        /// </summary>
        public bool bHasBreakpoint(UInt16 _address)
        {
            for (int i = 0; i < BreakPoints.Count; i++)
            {
                if (BreakPoints[i] == _address)
                    return true;
            }
            return false;
        }


        public void HardReset()
        {
            // Clears RAM and registers alike; BreakPoints is kept.
            Array.Clear(Memory, 0, Memory.Length);
            iSkipNext = 0;
            iDecodeCycles = 0;
            // 0x100000 is beyond any 16-bit PC, so no step-over target is pending.
            iPCToBreakOn = 0x100000;
            bBreak = false;
            bInterruptQueueingEnabled = false;
            iNbCyclesSinceStart = 0;
            InterruptQueue.Clear();
        }

        public void SoftReset()
        {
            // Clears only the 12 register words from A, so PC, SP and IA become 0 while RAM keeps
            // the loaded program.
            Array.Clear(Memory, (int)A, 12);
            iSkipNext = 0;
            iDecodeCycles = 0;
            iPCToBreakOn = 0x100000;
            bBreak = false;
            iNbCyclesSinceStart = 0;
            bInterruptQueueingEnabled = false;
            InterruptQueue.Clear();
        }


        public MachineState(Form1 _Parent)
        {
            Parent = _Parent;
            Memory = new UInt16[0x10000 + 12];
            BreakPoints = new List<UInt16>();
            InterruptQueue = new List<UInt16>();
            // Runs after the lists exist, since HardReset clears InterruptQueue.
            HardReset();
        }

        /// <summary>
        /// Returns a Memory index or a LitteralFlag-tagged value. iDest 0 marks the a (source)
        /// operand and 1 the b (destination), which matters only for 0x18. Operands that read a
        /// next word advance PC and add a decode cycle.
        /// </summary>
        public UInt32 DecodeParam(Int32 iDest, UInt32 ParamCode)
        {
            if (ParamCode < 8)                      //0x00 - 0x07: Register direct mode
                return A + ParamCode;
            if (ParamCode < 0x10)                   //0x08 - 0x0F: resister indirect mode
                return Memory[A + ParamCode - 8];
            if (ParamCode < 0x18)                   //0x10 - 0x17: [next word + register])
            {
                UInt16 register_value;
                iDecodeCycles++;
                register_value = Memory[A + ParamCode - 16];
                // The sum is masked to 16 bits, so register 0xFFFF plus next word 2 addresses RAM
                // 0x0001 rather than a register word.
                return (UInt32)(register_value + Memory[Memory[PC]++]) & 0xFFFF;
            }
            switch (ParamCode)
            {
                case 0x18: //PUSH / [SP--]
                    // A source reads the top word and then increments SP (a pop). A destination
                    // decrements SP first and addresses the new top (a push), so with SP 0 a push
                    // writes to 0xFFFF.
                    if (iDest == 0)
                    {
                        UInt16 sp_value = Memory[SP];
                        Memory[SP] += 1;
                        return sp_value;
                    }
                    else
                    {
                        return --Memory[SP];
                    }
                case 0x19: //PEEK / [SP]
                    return Memory[SP];
                case 0x1A: //PICK n / [SP + pc++]
                    {
                        Int32 sp_value;
                        iDecodeCycles++;
                        sp_value = Memory[SP];
                        return (UInt32)(sp_value + Memory[Memory[PC]++]) & 0xFFFF;
                    }
                // Returning the register's own index lets SP, PC and EX be read and written like
                // any operand, so SET PC, x jumps.
                case 0x1B: //SP
                    return SP;
                case 0x1C: //PC
                    return PC;
                case 0x1D: //EX
                    return EX;
                case 0x1E: //[next word]
                    iDecodeCycles++;
                    return Memory[Memory[PC]++];
                // Writes to this operand are discarded, while its word has already been consumed
                // from the instruction stream.
                case 0x1F: //next word (litteral)
                    iDecodeCycles++;
                    return (UInt32)Memory[Memory[PC]++] | LitteralFlag;
                default:
                    // Only the 6-bit a field can reach here, since b is masked to 5 bits; 0x21
                    // gives 0 and 0x3F gives 30.
                    if (ParamCode == 0x20)      //0x20 - 0x3F: literal value 0xffff-0x1e (-1..30) (inline -- no extra cycles)
                        return 0xFFFF | LitteralFlag;
                    return ((ParamCode - 0x21) | LitteralFlag);

            }
        }

        /// <summary>
        /// Execute the next instruction and increment the Program Counter
        /// </summary>
        /// <param name="_bStepOver"></param>
        /// <param name="DeviceList"></param>
        /// <returns></returns>
        public Int32 Tick(Boolean _bStepOver, ref List<Device> DeviceList)
        {
            // iRes gathers the handler's cycles, then the decode cycles, then one cycle per
            // skipped instruction.
            Int32 iRes = 0;
            UInt16 next_instr;
            UInt32 ParamCode1, ParamCode2;
            iDecodeCycles = 0;
            iSkipNext = 0;

            //Fetch our next instruction
            next_instr = Memory[Memory[PC]++];

            //Decode the instruction
            UInt16 cur_opcode = (UInt16)(next_instr & 0x1F);
            UInt16 ext_opcode;

            //non-basic instructions
            if (cur_opcode == 0x00)			// opcode == 0
            {
                // The extended opcode sits in bits 5..9 and the lone a operand in bits 10..15. For
                // example, 0x7C20 has low bits 0, extended opcode 0x01 (JSR) and a = 0x1F, a
                // next-word literal target.
                ext_opcode = (UInt16)((next_instr >> 5) & 0x1f);
                switch(ext_opcode)
                {
                    case 0x01:                  //JSR a
                        ParamCode1 = DecodeParam(0, (UInt32)((next_instr >> 10) & 0x3f));
                        // DecodeParam has already consumed any operand word, so Memory[PC] here is
                        // the return address JSR will push.
                        if (_bStepOver)
                            iPCToBreakOn = Memory[PC];
                        iRes = JSR(ParamCode1);
                        break;
                    case 0x08:                  //INT
                        ParamCode1 = DecodeParam(0, (UInt32)((next_instr >> 10) & 0x3f));
                        iRes = INT(ParamCode1);
                        break;
                    case 0x09:                  //IAG a
                        ParamCode1 = DecodeParam(0, (UInt32)((next_instr >> 10) & 0x3f));
                        iRes = IAG(ParamCode1);
                        break;
                    case 0x0A:                  //IAS
                        ParamCode1 = DecodeParam(0, (UInt32)((next_instr >> 10) & 0x3f));
                        iRes = IAS(ParamCode1);
                        break;
                    case 0x0B:                  //RFI a
                        ParamCode1 = DecodeParam(0, (UInt32)((next_instr >> 10) & 0x3f));
                        // The operand is decoded only so PC moves past any word it uses; RFI takes
                        // its values from the stack.
                        iRes = RFI();
                        break;
                    case 0x0C:                  //IAQ a
                        ParamCode1 = DecodeParam(0, (UInt32)((next_instr >> 10) & 0x3f));
                        iRes = IAQ(ParamCode1);
                        break;
                    case 0x10:                  //HWN a
                        ParamCode1 = DecodeParam(0, (UInt32)((next_instr >> 10) & 0x3f));
                        iRes = HWN(ParamCode1, ref DeviceList);
                        break;
                    case 0x11:                  //HWQ a
                        ParamCode1 = DecodeParam(0, (UInt32)((next_instr >> 10) & 0x3f));
                        iRes = HWQ(ParamCode1, ref DeviceList);
                        break;
                    case 0x12:                  //HWI a
                        ParamCode1 = DecodeParam(0, (UInt32)((next_instr >> 10) & 0x3f));
                        iRes = HWI(ParamCode1, ref DeviceList);
                        break;
                    case 0x02:                  //BRK
                        // BRK returns at once, so no decode cycles, skip handling, interrupt
                        // delivery, breakpoint check or cycle-total update happens for it.
                        bBreak = true;
                        return 1;

                    default:
                        // Unknown opcodes return -1 with PC already past the instruction word.
                        return -1;
                }
            }


            //Basic Instructions
            else
            {
                // a is decoded before b, so a's next word comes first after the instruction, and a
                // acts as a source (pop) while b acts as a destination (push). For example, 0x7C01
                // is opcode 1 (SET), b = 0 (register A) and a = 0x1F, so it sets A to the
                // following word.
                ParamCode2 = DecodeParam(0, (UInt32)((next_instr >> 10) & 0x3f));
                ParamCode1 = DecodeParam(1, (UInt32)((next_instr >> 5) & 0x1f));
                switch (cur_opcode)
                {
                    case 0x01:              //SET b, a
                        iRes = SET(ParamCode1, ParamCode2);
                        break;
                    case 0x02:              //ADD b, a
                        iRes = ADD(ParamCode1, ParamCode2);
                        break;
                    case 0x03:              //SUB b, a
                        iRes = SUB(ParamCode1, ParamCode2);
                        break;
                    case 0x04:              //MUL b, a
                        iRes = MUL(ParamCode1, ParamCode2);
                        break;
                    case 0x05:              //MLI b, a
                        iRes = MLI(ParamCode1, ParamCode2);
                        break;
                    case 0x06:              //DIV b, a
               	        iRes = DIV(ParamCode1, ParamCode2);
                        break;
                    case 0x07:              //DVI b, a
                        iRes = DVI(ParamCode1, ParamCode2);
                        break;
                    case 0x08:              //MOD b, a
                   		iRes = MOD(ParamCode1, ParamCode2);
		   	            break;
                    case 0x09:              //MDI b, a
                        iRes = MDI(ParamCode1, ParamCode2);
                        break;
                    case 0x0a:              //AND b, a
               		    iRes = AND(ParamCode1, ParamCode2);
		   	            break;
                    case 0x0b:              //BOR b, a
                        iRes = BOR(ParamCode1, ParamCode2);
                        break;
                    case 0x0c:              //XOR b, a
                        iRes = XOR(ParamCode1, ParamCode2);
                        break;
                    case 0x0d:              //SHR b, a
                        iRes = SHR(ParamCode1, ParamCode2);
                        break;
                    case 0x0e:              //ASR b, a
                        iRes = ASR(ParamCode1, ParamCode2);
                        break;
                    case 0x0f:              //SHL b, a
                        iRes = SHL(ParamCode1, ParamCode2);
                        break;
                    case 0x10:              //IFB b, a
                        iRes = IFB(ParamCode1, ParamCode2);
                        break;
                    case 0x11:              //IFC b, a
                        iRes = IFC(ParamCode1, ParamCode2);
                        break;
                    case 0x12:              //IFE b, a
                        iRes = IFE(ParamCode1, ParamCode2);
                        break;
                    case 0x13:              //IFN b, a
                        iRes = IFN(ParamCode1, ParamCode2);
                        break;
                    case 0x14:              //IFG b, a
                        iRes = IFG(ParamCode1, ParamCode2);
                        break;
                    case 0x15:              //IFA b, a
                        iRes = IFA(ParamCode1, ParamCode2);
                        break;
                    case 0x16:              //IFL b, a
                        iRes = IFL(ParamCode1, ParamCode2);
                        break;
                    case 0x17:              //IFU b, a
                        iRes = IFU(ParamCode1, ParamCode2);
                        break;
                    case 0x1a:              //ADX b, a
                        iRes = ADX(ParamCode1, ParamCode2);
                        break;
                    case 0x1b:              //SBX b, a
                        iRes = SBX(ParamCode1, ParamCode2);
                        break;
                    case 0x1e:              //STI b, a
                        iRes = STI(ParamCode1, ParamCode2);
			            break;
                    case 0x1f:              //STD b, a
                        iRes = STD(ParamCode1, ParamCode2);
			            break;
                    default:
                        return -1;
                }
            }
            // Decode cycles are added now because the skip loop resets iDecodeCycles for each
            // instruction it passes over.
            iRes += iDecodeCycles;
            // Skipping decodes operands only to move PC past their next words. No handler runs,
            // and each skipped instruction adds one cycle.
            while (iSkipNext == 1)
            {
                iSkipNext = 0;
                //Fetch our next instruction
                next_instr = Memory[Memory[PC]++];

                //Decode the instruction
                UInt16 SavedSP = Memory[SP];
                cur_opcode = (UInt16)(next_instr & 0x1F);
                //non-basic instructions
                if (cur_opcode == 0x00)			// opcode == 0
                {
                    ext_opcode = (UInt16)((next_instr >> 5) & 0x1f);
                    switch (ext_opcode)
                    {
                        case 0x01:                  //JSR a
                        case 0x08:                  //INT
                        case 0x09:                  //IAG a
                        case 0x0A:                  //IAS
                        case 0x0B:                  //RFI a
                        case 0x0C:                  //IAQ a
                        case 0x10:                  //HWN a
                        case 0x11:                  //HWQ a
                        case 0x12:                  //HWI a
                            DecodeParam(0, (UInt32)((next_instr >> 10) & 0x3f));
                            break;
                        case 0x02:                  //BRK
                            break;

                        default:
                            return -1;
                    }
                }


                //Basic Instructions
                else
                {
                    DecodeParam(0, (UInt32)((next_instr >> 10) & 0x3f));
                    DecodeParam(1, (UInt32)((next_instr >> 5) & 0x1f));
                    switch (cur_opcode)
                    {
                        case 0x10:              //IFB b, a
                        case 0x11:              //IFC b, a
                        case 0x12:              //IFE b, a
                        case 0x13:              //IFN b, a
                        case 0x14:              //IFG b, a
                        case 0x15:              //IFA b, a
                        case 0x16:              //IFL b, a
                        case 0x17:              //IFU b, a
                            // A skipped conditional keeps the loop going, so in IFE, IFN, SET all
                            // three are passed over when the IFE test fails.
                            iSkipNext = 1;
                            break;
                    }
                }
                // Restoring SP undoes any PUSH or POP effect that DecodeParam had on SP for the
                // skipped instruction.
                Memory[SP] = SavedSP;
                iDecodeCycles = 0;
                iRes += 1;
                //And keep peeking at the next instruction;
            }

            // No queued interrupt is delivered while a break is pending, and SendInterrupt queues
            // in that state too.
            if (!bBreak)
                HandlePendingInterrupts();


            // Checked after interrupt delivery, so a breakpoint on a handler's first word stops
            // there.
            if (bHasBreakpoint(Memory[PC]))
                bBreak = true;
            iNbCyclesSinceStart += iRes;
            return iRes;            //number of cycles the instruction took
        }

        /// <summary>
        /// Literal operands yield their low 16 bits; anything else is a Memory index, RAM or
        /// register.
        /// </summary>
        public UInt32 EVAL(UInt32 param)
        {
            if ((param & LitteralFlag) != 0)
                return param & 0xFFFF;
            else
                return Memory[param];
        }

        public void ASSIGN(UInt32 param, UInt32 value)
        {
            // Writes to literal operands, such as a b field of 0x1F, are dropped, while handlers
            // may still update EX.
            if ((param & LitteralFlag) != 0)
                return;
            else
            {
                // Only the low 16 bits are stored, so a sum of 0x10002 stores 2.
                Memory[param] = (UInt16)(value & 0xFFFF);
                // Only RAM writes can raise a break, either through a breakpoint on the written
                // address or when Parent.PDB_bIsCode returns true for it; register writes never
                // do.
                if (param < 0x00010000)
                {
                    if (bHasBreakpoint((UInt16)param))
                        bBreak = true;
                    if (Parent.PDB_bIsCode((UInt16)param))
                        bBreak = true;
                }
            }
        }

        public int JSR(UInt32 param)
        {
            // The target is read before SP moves. PC already points past the operand words, so the
            // pushed value is the return address.
            UInt32 new_addr = EVAL(param);
            Memory[--Memory[SP]] = Memory[PC];
            Memory[PC] = (UInt16)new_addr;
            return 2;
        }

        public int SET(UInt32 paramB, UInt32 paramA)
        {
            UInt32 val = EVAL(paramA);
            ASSIGN(paramB, val);
            return 1;
        }

        public int ADD(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            valB += valA;
            ASSIGN(paramB, valB);
            // EX is written after ASSIGN, so when b is EX the carry wins. For example, 0xFFFF + 2
            // = 0x10001 stores 1 and sets EX to 1.
            Memory[EX] = (UInt16)((valB > 0xFFFF) ? 1 : 0);
            return 2;
        }

        public int SUB(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // The UInt32 difference wraps and ASSIGN keeps 16 bits: 1 - 2 gives 0xFFFFFFFF, which
            // stores 0xFFFF, and EX becomes 0xFFFF for the borrow.
            ASSIGN(paramB, valB - valA);
            Memory[EX] = (UInt16)((valA > valB) ? 0xFFFF : 0);
            return 2;
        }

        public int MUL(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // Two 16-bit factors fit in 32 bits; 0x8000 * 4 = 0x20000 stores 0 and puts 2 in EX.
            ASSIGN(paramB, valB * valA);
            Memory[EX] = (UInt16)(((valB * valA) >> 16) & 0xFFFF);
            return 2;
        }

        public int DIV(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // A zero divisor stores 0 and clears EX instead of throwing.
            if (valA == 0)
            {
                ASSIGN(paramB, 0);
                Memory[EX] = 0;
            }
            else
            {
                ASSIGN(paramB, valB / valA);
                // EX gets the fractional part scaled by 0x10000: 1 / 2 stores 0 and EX = 0x10000 /
                // 2 = 0x8000.
                Memory[EX] = (UInt16)(((valB << 16) / valA) & 0xffff);
            }
            return 3;
        }

        public int MOD(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // A zero divisor stores 0, and EX is left as it was.
            ASSIGN(paramB, (valA == 0) ? 0 : valB % valA);
            return 3;
        }

        public int SHL(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // C# uses only the low 5 bits of a UInt32 shift count, so a count of 33 shifts by 1.
            // 0x8001 << 1 = 0x10002 stores 2 and puts 1 in EX.
            ASSIGN(paramB, valB << (Int32)valA);
            Memory[EX] = (UInt16)(((valB << (Int32)valA) >> 16) & 0xFFFF);
            return 1;
        }

        public int SHR(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            ASSIGN(paramB, valB >> (Int32)valA);
            // EX collects the bits shifted out, aligned to its top: 3 >> 1 stores 1, and EX =
            // (0x30000 >> 1) & 0xFFFF = 0x8000.
            Memory[EX] = (UInt16)(((valB << 16) >> (Int32)valA) & 0xFFFF);
            return 1;
        }

        public int AND(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // The bitwise operations leave EX unchanged.
            ASSIGN(paramB, valB & valA);
            return 1;
        }

        public int BOR(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            ASSIGN(paramB, valB | valA);
            return 1;
        }

        public int XOR(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            ASSIGN(paramB, valB ^ valA);
            return 1;
        }

        public int IFE(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // A failed test sets iSkipNext to 1 so Tick steps over the following instruction; a
            // passing test lets it run.
            iSkipNext = (valB == valA) ? 0 : 1;
            return 2;
        }

        public int IFN(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            iSkipNext = (valB != valA) ? 0 : 1;
            return 2;
        }

        public int IFG(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // Unsigned comparison: 0xFFFF is greater than 1 here, unlike in IFA.
            iSkipNext = (valB > valA) ? 0 : 1;
            return 2;
        }

        public int IFB(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // Passes when the operands share any set bit.
            iSkipNext = ((valB & valA) != 0) ? 0 : 1;
            return 2;
        }

        public int MDI(UInt32 paramB, UInt32 paramA)
        {
            Int32 valB = (Int32)EVAL(paramB);
            Int32 valA = (Int32)EVAL(paramA);
            // Shifting left and then arithmetically right sign-extends the 16-bit value, so 0xFFFF
            // becomes -1. C# % keeps the dividend's sign, so -7 MDI 2 stores 0xFFFF (-1); a zero
            // divisor stores 0.
            valB <<= 16;
            valA <<= 16;
            valB >>= 16;
            valA >>= 16;
            ASSIGN(paramB, (UInt32)(((valA == 0) ? 0 : (valB % valA)) & 0xFFFF));
            return 3;
        }

        public int MLI(UInt32 paramB, UInt32 paramA)
        {
            Int32 valB = (Int32)EVAL(paramB);
            Int32 valA = (Int32)EVAL(paramA);
            valB <<= 16;
            valA <<= 16;
            valB >>= 16;
            valA >>= 16;
            // The signed factors fit in Int32: -1 * 2 = -2 stores 0xFFFE, and EX gets (-2 >> 16) &
            // 0xFFFF = 0xFFFF.
            UInt16 result = (UInt16)((valB * valA) & 0xFFFF);
            ASSIGN(paramB, result);
            Memory[EX] = (UInt16)(((valB * valA) >> 16) & 0xFFFF);
            return 2;
        }

        public int DVI(UInt32 paramB, UInt32 paramA)
        {
            Int32 valB = (Int32)EVAL(paramB);
            Int32 valA = (Int32)EVAL(paramA);
            valB <<= 16;
            valA <<= 16;
            valB >>= 16;
            valA >>= 16;
            if (valA == 0)
            {
                ASSIGN(paramB, 0);
                Memory[EX] = 0;
            }
            else
            {
                // C# division truncates toward zero, so -7 / 2 stores -3 as 0xFFFD.
                ASSIGN(paramB, (UInt32)((valB / valA) & 0xFFFF));
                // Widened to 64 bits, as 0x8000 << 16 divided by -1 overflows 32 bits.
                Memory[EX] = (UInt16)((((Int64)valB << 16) / valA) & 0xffff);
            }
            return 3;
        }

        public int ASR(UInt32 paramB, UInt32 paramA)
        {
            Int32 valB = (Int32)EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            valB <<= 16;
            valB >>= 16;
            // The sign-extended value is shifted arithmetically: 0x8001 ASR 1 becomes 0xFFFFC000
            // and stores 0xC000, and EX gets the shifted-out bit at its top, 0x8000.
            ASSIGN(paramB, (UInt32)(valB >> (Int32)valA));
            Memory[EX] = (UInt16)(((valB << 16) >> (Int32)valA) & 0xFFFF);
            return 1;
        }


        public int STI(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valA = EVAL(paramA);
            ASSIGN(paramB, valA);
            Memory[I]++;
            Memory[J]++;
            return 2;
        }

        public int STD(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valA = EVAL(paramA);
            ASSIGN(paramB, valA);
            Memory[I]--;
            Memory[J]--;
            return 2;
        }

        public int IFC(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // Passes only when the operands share no set bit, the reverse of IFB.
            iSkipNext = ((valB & valA) == 0) ? 0 : 1;
            return 2;
        }

        public int IFA(UInt32 paramB, UInt32 paramA)
        {
            Int32 valB = (Int32)EVAL(paramB);
            Int32 valA = (Int32)EVAL(paramA);
            // Sign-extended comparison: 0xFFFF (-1) is not above 1, so IFA 0xFFFF, 1 fails.
            valB <<= 16;
            valA <<= 16;
            valB >>= 16;
            valA >>= 16;
            iSkipNext = ((valB > valA) ? 0 : 1);
            return 2;
        }

        public int IFL(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // Unsigned less-than; IFU is its signed form.
            iSkipNext = ((valB < valA) ? 0 : 1);
            return 2;
        }

        public int IFU(UInt32 paramB, UInt32 paramA)
        {
            Int32 valB = (Int32)EVAL(paramB);
            Int32 valA = (Int32)EVAL(paramA);
            valB <<= 16;
            valA <<= 16;
            valB >>= 16;
            valA >>= 16;
            // After sign extension 0xFFFF (-1) is below 0, so IFU 0xFFFF, 0 passes.
            iSkipNext = ((valB < valA) ? 0 : 1);
            return 2;
        }

        public int ADX(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // EX is added to the sum, then becomes 1 on a carry out of 16 bits, else 0.
            valB += valA + Memory[EX];
            ASSIGN(paramB, valB);
            // Example: 0xFFFF + 0 with EX 1 gives 0x10000, which stores 0 and sets EX to 1.
            Memory[EX] = (UInt16)((valB > 0xFFFF) ? 1 : 0);
            return 3;
        }

        public int SBX(UInt32 paramB, UInt32 paramA)
        {
            UInt32 valB = EVAL(paramB);
            UInt32 valA = EVAL(paramA);
            // EX is taken as signed, so a borrow of 0xFFFF counts as -1.
            Int32 iRes = (Int32)valB - (Int32)valA + (Int16)Memory[EX];
            ASSIGN(paramB, (UInt32)iRes);
            // Example: 0 - 1 with EX 0 gives -1, which is stored as 0xFFFF with EX set to 0xFFFF.
            Memory[EX] = (UInt16)((iRes < 0) ? 0xFFFF : ((iRes > 0xFFFF) ? 1 : 0));
            return 3;
        }

        public int INT(UInt32 paramA)
        {
            UInt32 valA = EVAL(paramA);
            // SendInterrupt drops the message while IA is 0, but the 4 cycles are still charged.
            SendInterrupt((UInt16)valA);
            return 4;
        }

        public int IAG(UInt32 paramA)
        {
            // With a literal operand nothing is written, since ASSIGN drops the write.
            ASSIGN(paramA, Memory[IA]);
            return 1;
        }

        public int IAS(UInt32 paramA)
        {
            UInt32 valA = EVAL(paramA);
            Memory[IA] = (UInt16)(valA & 0xFFFF);
            return 1;
        }

        public int RFI()
        {
            // Pops A and then PC, reversing TriggerInterrupt's pushes. It also reopens delivery,
            // so the next queued message can go out at the end of a Tick.
            bInterruptQueueingEnabled = false;
            Memory[A] = Memory[Memory[SP]++];
            Memory[PC] = Memory[Memory[SP]++];
            return 3;
        }

        public int IAQ(UInt32 paramA)
        {
            UInt32 valA = EVAL(paramA);
            // Any nonzero value holds interrupts in the queue; 0 lets HandlePendingInterrupts
            // deliver them again.
            bInterruptQueueingEnabled = ((valA & 0xFFFF) != 0);
            return 2;
        }

        public int HWN(UInt32 paramA, ref List<Device> DeviceList)
        {
            // The count goes through ASSIGN, so only its low 16 bits are kept.
            ASSIGN(paramA, (UInt32)(DeviceList.Count));
            return 2;
        }

        public int HWQ(UInt32 paramA, ref List<Device> DeviceList)
        {
            UInt32 device_id = EVAL(paramA);
            // An id beyond the list leaves the registers untouched. The device's returned cost is
            // ignored, and HWQ always takes 4 cycles.
            if(device_id < DeviceList.Count)
                DeviceList[(Int32)device_id].ReceiveHWQ(this);
            return 4;
        }

        public int HWI(UInt32 paramA, ref List<Device> DeviceList)
        {
            UInt32 device_id = EVAL(paramA);

            Int32 iCycles = 4;
            // The device's returned cycles are added, so HWI on the floppy's READ_SECTOR costs 4 +
            // 4 + seek + 1111*C.
            if (device_id < DeviceList.Count)
                iCycles += DeviceList[(Int32)device_id].ReceiveInterrupt(this);

            return iCycles;

        }

        public void HandlePendingInterrupts()
        {
            // While queueing is on, messages stay queued until RFI or IAQ 0 clears it.
            if(bInterruptQueueingEnabled)
                return;
                
            if(InterruptQueue.Count > 0)
            {
                // Takes the oldest message, one per call; if IA is 0, TriggerInterrupt discards
                // it.
                UInt16 iMessage = InterruptQueue[0];
                InterruptQueue.RemoveAt(0);
                TriggerInterrupt(iMessage);
            }
        }
        
        public void TriggerInterrupt(UInt16 InterruptMessage)
        {
            // With IA 0, interrupts are disabled and the message is lost.
            if(Memory[IA] == 0)
                return;

            // Further interrupts are queued until the handler ends with RFI.
            bInterruptQueueingEnabled = true;

            // Pushes PC and then A, leaving A on top for RFI to pop first; SP 0 wraps to 0xFFFF.
            Memory[SP]--;
            Memory[Memory[SP]] = Memory[PC];
            Memory[SP]--;
            Memory[Memory[SP]] = Memory[A];

            Memory[PC] = Memory[IA];
            Memory[A] = InterruptMessage;
        }

        public void SendInterrupt(UInt16 InterruptMessage)
        {
            // IA 0 drops the message outright instead of queueing it.
            if(Memory[IA] == 0)
                return;
                
            // Queued while a handler is active or execution is stopped, to be delivered later by
            // HandlePendingInterrupts.
            if(bInterruptQueueingEnabled || bBreak)
            {
                InterruptQueue.Add(InterruptMessage);
                
                return;
            }
            else
            {
                TriggerInterrupt(InterruptMessage);
            }
        }
    }
}
