using AlraVia;
using DalraNo;
using System;
using System.Threading;

namespace TORRADOR8x8Cube
{
    /// <summary>
    /// Throws a die on the TORRADOR8x8: a few random faces as a rolling animation, then the face of
    /// the number thrown, which stays on the board.
    /// </summary>
    public class TORRADOR8x8Dize
    {
        private const int RollingFaces = 10;
        private const int PauseBetweenFaces = 100;

        /// <summary>
        /// Top left LED of each pip's 2x2 block, as row and column pairs, for the numbers 1 to 6.
        /// </summary>
        private static readonly int[][] Pips =
        {
            new[] { 3, 3 },
            new[] { 0, 0, 6, 6 },
            new[] { 0, 0, 3, 3, 6, 6 },
            new[] { 0, 0, 0, 6, 6, 0, 6, 6 },
            new[] { 0, 0, 0, 6, 3, 3, 6, 0, 6, 6 },
            new[] { 0, 0, 0, 6, 3, 0, 3, 6, 6, 0, 6, 6 }
        };

        private static readonly Random random = new Random();

        private ComPortDevice device;

        public TORRADOR8x8Dize(ComPortDevice device)
        {
            this.device = device;
        }

        public void Roll()
        {
            for (int i = 0; i < RollingFaces; i++)
            {
                this.ShowFace(random.Next(1, 7));
                Thread.Sleep(PauseBetweenFaces);
            }
            this.ShowFace(random.Next(1, 7));
        }

        private void ShowFace(int number)
        {
            var matrix = new TORRADOR8x8LedMatrix();
            var pips = Pips[number - 1];
            for (int i = 0; i < pips.Length; i += 2)
            {
                matrix[pips[i], pips[i + 1]] = true;
                matrix[pips[i], pips[i + 1] + 1] = true;
                matrix[pips[i] + 1, pips[i + 1]] = true;
                matrix[pips[i] + 1, pips[i + 1] + 1] = true;
            }
            this.device.SendCommandToDevice((byte)TORRADOR8x8.Commands.SetAllLedsCommand, matrix.GetBytes());
        }
    }
}
