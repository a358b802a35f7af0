/*
 * Holds a known program image with a per-word mask, and Locate finds it in emulator RAM by trying
 * every base address until the masked words match. Once it is located, LocatedAddress turns symbol
 * and data-section offsets into absolute addresses for label lookup and for code and data tests.
 * UnresolvedSymbol keeps the list of addresses where a named symbol is used.
 */
using System;
using System.Collections.Generic;

namespace DCPUStation
{
    /// <summary>
    /// A struct holding a List reference, so copies share one UsedAddresses list and a change made
    /// through any copy is seen by all.
    /// </summary>
    public struct UnresolvedSymbol
    {
        public string SymbolName;
        public UInt32 Address;
        public List<UInt32> UsedAddresses;

        public bool bUsedAtAddress(UInt16 address)
        {
            for (Int32 i = 0; i < UsedAddresses.Count; i++)
            {
                if (UsedAddresses[i] == address)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes only the first matching entry; later duplicates stay.
        /// </summary>
        public void RemoveUsedAddress(UInt16 address)
        {
            for (Int32 i = 0; i < UsedAddresses.Count; i++)
            {
                if (UsedAddresses[i] == address)
                {
                    UsedAddresses.RemoveAt(i);
                    return;
                }
            }
        }
        
        /// <summary>
        /// Swaps address1 and address2 in place throughout the whole list.
        /// </summary>
        public void SwapUsedAddresses(UInt16 address1, UInt16 address2)
        {
            // Each match is replaced at the same index, so order is kept; for example, [1, 2, 3]
            // swapped on 1 and 3 becomes [3, 2, 1].
            for (Int32 i = 0; i < UsedAddresses.Count; i++)
            {
                if (UsedAddresses[i] == address1)
                {
                    UsedAddresses.RemoveAt(i);
                    UsedAddresses.Insert(i, address2);
                }
                else if (UsedAddresses[i] == address2)
                {
                    UsedAddresses.RemoveAt(i);
                    UsedAddresses.Insert(i, address1);
                }
            }
        }
        
    }
    public class ProgramDataBase
    {
        /// <summary>
        /// Set by Locate; while false, bInDataSection, PDB_bIsCode and bIsALabel answer false.
        /// </summary>
        public Boolean bLocated;
        public UInt16 LocatedAddress;

        /// <summary>
        /// Parallel to Code: 0xFFFF marks words that Locate must match exactly, and any nonzero
        /// value marks the word as code for PDB_bIsCode.
        /// </summary>
        public List<UInt16> CodeMask;
        public List<UInt16> Code;

        public List<PDB_Symbol> Symbols;
        public List<DataSection> DataSections;

        
        public ProgramDataBase()
        {
            bLocated = false;
            LocatedAddress = 0x0;

            CodeMask = new List<UInt16>();
            Code = new List<UInt16>();
            Symbols = new List<PDB_Symbol>();
            DataSections = new List<DataSection>();
        }


        /// <summary>
        /// Words whose mask is not 0xFFFF are ignored, and addresses wrap with &amp; 0xFFFF; an
        /// empty Code matches at any base.
        /// </summary>
        public bool bMatch(ref MachineState machine, UInt32 uiBaseAddress)
        {
            for(Int32 i = 0; i < Code.Count; i++)
            {
                if (CodeMask[i] == 0xFFFF)
                {
                    if (machine.Memory[((UInt32)i + uiBaseAddress) & 0xFFFF] != Code[i])
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Find this ProgramDataBase in the RAM
        /// </summary>
        /// <param name="machine">RAM buffer</param>
        public void Locate(ref MachineState machine)
        {
            // Tries bases from 0 upward and keeps the first match. The bound keeps the image
            // inside 64K words, so a 3-word image tries bases 0..0xFFFD.
            for (UInt32 i = 0; i <= 0x10000 - Code.Count; i++)
            {
                if (bMatch(ref machine, i))
                {
                    bLocated = true;
                    LocatedAddress = (UInt16)i;
                    return;
                }
            }
            bLocated = false;
        }

        public Boolean bInDataSection(UInt16 address)
        {
            if (!bLocated)              //We cant test anything if this bPDB isnt located
                return false;
                
            for(Int32 i = 0; i < DataSections.Count; i++)
            {
                // Section bounds are offsets from LocatedAddress, with the start included and the
                // end excluded: at 0x100, a section 0x10..0x20 covers 0x110..0x11F.
                if (address >= LocatedAddress + DataSections[i].StartAddress && address < LocatedAddress + DataSections[i].EndAddress)
                    return true;
            }
            return false;
        }

        public Boolean PDB_bIsCode(UInt16 address)
        {
            if (!bLocated)
                return false;

            // The mask is indexed by the offset from LocatedAddress, and any nonzero mask counts
            // as code, not just 0xFFFF.
            if(address >= LocatedAddress && address < LocatedAddress + CodeMask.Count && CodeMask[address - LocatedAddress] != 0)
            {
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Find out if a given address holds a label
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public Boolean bIsALabel(UInt16 address)
        {
            if (!bLocated)
                return false;
            for (Int32 i = 0; i < Symbols.Count; i++)
            {
                if (address == LocatedAddress + Symbols[i].address)
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// Return a given label at a given address
        /// </summary>
        /// <param name="address">text address to match</param>
        /// <returns>A string version of the matched label, LabelError if failure</returns>
        public String GetLabel(UInt16 address)
        {
            // Unlike bIsALabel, this does not check bLocated; when several symbols share an
            // address, the first one wins.
            for (Int32 i = 0; i < Symbols.Count; i++)
            {
                if (address == LocatedAddress + Symbols[i].address)
                    return Symbols[i].name;
            }
            return "LabelError";
        }
    }
}
