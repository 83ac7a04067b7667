/*
 * Computes a 16-bit CRC bit by bit, most significant bit first, over the bytes passed to Shift.
 * The register starts at 0xFFFF with polynomial 0x8005 unless CRC16_init sets other values.
 * Afterwards callers read the result as two bytes (high byte first) or as one 16-bit value.
 */
using System;

namespace AlraVia
{
    public class CRC16
    {
        #region CONSTANTS

        const ushort Polynom = 0x8005;

        const ushort InitialValue = 0xFFFF;

        #endregion

        #region FIELDS
        ushort polynom = Polynom;
        /// <summary>
        /// Bits above 15 build up as Shift moves the register left, but only bit 15 is ever tested,
        /// and every getter keeps just the low 16 bits.
        /// </summary>
        ulong crcValue = InitialValue;
        #endregion

        public CRC16()
        {
            CRC16_init(InitialValue, Polynom);
        }

        #region PROPERTIES

        public byte CRC16_High
        {
            get { return (byte)((this.crcValue >> 8) & 0xFF); }
        }

        public byte CRC16_Low
        {
            get { return (byte)((this.crcValue) & 0xFF); }
        }

        public byte[] CrcBytes
        {
            get { 
                byte[] bytes = new byte[2];
                // Puts the high byte first, the same order as CRC16_High followed by CRC16_Low.
                bytes[0] = (byte)((this.crcValue >> 8) & 0xFF);
                bytes[1] = (byte)((this.crcValue) & 0xFF);
                return bytes;
            }
        }

        public UInt16 Value
        {
            get { return (ushort)this.crcValue; }
        }

        #endregion

        #region METHODS

        public void CRC16_init(ushort startValue, ushort polynom)
        {
            this.crcValue = startValue;
            this.polynom = polynom;
        }

        public void Shift(int val)
        {
            for (int i = 0; i < 8; i++)
            {
                // XORs in the polynomial only when bit 15 of the register differs from the data
                // byte's current top bit. For example, with register 0xFFFF and data 0x02, the
                // first pass gives 0x8000 ^ 0, so the polynomial applies.
                if (((long)(this.crcValue & 0x8000) ^ ((val & 0x80) << 8)) == 0x8000) 
                {
                    this.crcValue = ((this.crcValue << 1) ^ this.polynom);
                }
                else
                {
                    this.crcValue = (this.crcValue << 1);
                }

                val = (val << 1);
            }
        }

        public void Shift(byte[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                Shift(values[i]);
            }
        }

        #endregion
    }
}
