/*
 * Plain data holders: an address range, a symbol name with its address, and a token made of a
 * TokenTypes kind, its text, a number and a 32-bit address.
 */
using System;

namespace DCPUStation
{
    /// <summary>
    /// Section de données
    /// </summary>
    public struct DataSection
    {
        public ushort StartAddress;
        public ushort EndAddress;
    }

    public struct PDB_Symbol
    {
        public String name;
        public ushort address;
    }

    public struct Token
    {
        public TokenTypes eTokenType;
        public String TokenString;
        public int Number;
        public UInt32 Address;

    }

    public enum TokenTypes
    {
        /// <summary>
        /// NULL is listed first, so a default Token has the NULL kind.
        /// </summary>
        NULL,
        Number,
        Identifier,
        OpenBracket,
        ClosedBracket,
        OpenParenthesis,
        ClosedParenthesis,
        OpenAccolade,
        ClosedAccolade,
        Define,
        Plus,
        Comma,
        String,
        Semicolon,
        Dot,
    }

}
