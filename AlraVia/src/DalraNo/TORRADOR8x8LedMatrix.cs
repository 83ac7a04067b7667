/*
 * Keeps an 8 by 8 grid of on/off LED states and packs it into eight bytes, one per column, where
 * bit n of a column's byte holds row n. Callers set single LEDs through the indexer or all at once
 * with SetAllLeds, then call GetBytes for the packed form.
 */
using System;

namespace DalraNo
{
    public class TORRADOR8x8LedMatrix
    {
        public const int FieldWidth = 8;
        public const int FieldHeight = 8;
        public const int AllLeds = FieldWidth * FieldHeight;

        bool[,] leds;

        public TORRADOR8x8LedMatrix()
        {
            // Every LED starts off, because a new bool array is all false.
            leds = new bool[FieldWidth, FieldHeight];
        }

        public bool this[int row, int column]
        {
            get
            {
                return this.leds[row, column];
            }
            set
            {
                leds[row, column] = value;
            }
        }

        public byte[] GetBytes()
        {
            // Starts zeroed, so here SetBit only ever adds bits.
            byte[] result = new byte[FieldWidth];

            for (int row = 0; row < FieldHeight; row++)
            {
                for (int column = 0; column < FieldWidth; column++)
                {
                    // For example, LEDs lit at rows 0 and 2 of column 3 make result[3] equal to
                    // 0x05.
                    SetBit(ref result[column], row, this[row, column]);
                }
            }

            return result;
        }

        public void SetAllLeds(bool state)
        {
            for (int row = 0; row < FieldHeight; row++)
            {
                for (int column = 0; column < FieldWidth; column++)
                {
                    this[row, column] = state;
                }
            }
        }

        static void SetBit(ref byte b, int index, bool state)
        {
            // Gives 2 to the power of index, so index 3 gives 8. The branches below add or
            // subtract that value only when the bit must change, so a bit already in the wanted
            // state is left as it is.
            byte bitValue = (byte)Math.Pow(2, index);

            // current value is 1
            if ((b & bitValue) != 0x0)
            {
                if (state == false)
                {
                    // set value to 0
                    b = (byte)(b - bitValue);
                }
            }
            else
            {
                // current value is 0
                if (state == true)
                {
                    // set value to 1
                    b = (byte)(b + bitValue);
                }
            }
        }
    }
}
