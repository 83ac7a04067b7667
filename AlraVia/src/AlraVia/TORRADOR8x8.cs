using System.IO.Ports;

// COMMAND STRUCTURE
// --------------------------------------------------------
// || STX | LENGTH HIGH | LENGTH LOW | OPCODE | PARA 1 | PARA2 | ...  | CHKSUM HIGH | CHKSUM LOW ||
// --------------------------------------------------------
namespace AlraVia
{
    /// <summary>
    /// Serial settings and opcodes for the display; a reply carries the same opcode as the command.
    /// </summary>
    public static class TORRADOR8x8
    {
        public enum Commands
        {
            SetPreviewModeCommand = 0x42,
            SetAllLedsCommand = 0x44
        }

        #region CONSTANTS
        public static readonly int BaudRate = 38400;
        public static readonly Parity Parity = Parity.None;
        public static readonly int Databits = 8;
        public static readonly StopBits StopBits = StopBits.One;
        public static readonly int ReadTimeout = 500;
        public static readonly int WriteTimeout = 500;
        /// <summary>
        /// Milliseconds; ComPortDevice pauses this long between writing and reading.
        /// </summary>
        public static readonly int WaitBetweenWriteAndRead = 50;
        #endregion
    }
}
