/*
 * Checks the CRC16 over a blank-picture frame and how TORRADOR8x8LedMatrix packs LEDs into bytes.
 */
using AlraVia;
using DalraNo;
using Xunit;

namespace TORRADOR8x8Cube.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void Crc16OfTheBlankMatrixHandshakeIsC787()
        {
            var crc16 = new CRC16();
            crc16.Shift(new byte[] { 0x02, 0x00, 0x09, 0x44, 0, 0, 0, 0, 0, 0, 0, 0 });

            Assert.Equal(new byte[] { 0xC7, 0x87 }, crc16.CrcBytes);
        }

        [Fact]
        public void LedMatrixPacksOneByteEachColumnWithTheRowAsBit()
        {
            var matrix = new TORRADOR8x8LedMatrix();
            matrix[0, 3] = true;
            matrix[2, 3] = true;
            // Rows 0 and 2 of column 3 set bits 0 and 2 of byte 3, which gives 1 + 4 = 0x05.
            Assert.Equal(new byte[] { 0, 0, 0, 0x05, 0, 0, 0, 0 }, matrix.GetBytes());

            // Every bit set gives 0xFF in all eight bytes.
            matrix.SetAllLeds(true);
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, matrix.GetBytes());
            matrix.SetAllLeds(false);
            Assert.Equal(new byte[8], matrix.GetBytes());
        }
    }
}
