/*
 * Runs ComPortDevice against a BoardStandIn over a pseudo terminal, then checks what
 * SendCommandToDevice returns and which lines the board process printed. Each test makes its own
 * BoardStandIn in a using block, so the port and process are closed even when an assertion fails.
 */
using AlraVia;
using DalraNo;
using System.Linq;
using Xunit;

namespace TORRADOR8x8Cube.Tests
{
    public class BoardTests
    {
        [Fact]
        public void HandshakeIsAnsweredAndArrivesAsAnEmptyPicture()
        {
            using (var board = new BoardStandIn())
            {
                // A blank matrix is eight zero bytes.
                var answer = board.Device.SendCommandToDevice((byte)TORRADOR8x8.Commands.SetAllLedsCommand, new TORRADOR8x8LedMatrix().GetBytes());

                Assert.Equal(new byte[8], answer);
                // One Befehl line with 0x44 and the parameters in hex, then eight rows of dots for
                // the unlit picture.
                Assert.Equal(new[] { "Befehl 0x44, Parameter: 00 00 00 00 00 00 00 00" }.Concat(Enumerable.Repeat("........", 8)), board.Output());
            }
        }

        [Fact]
        public void EscapedParameterBytesArriveWhole()
        {
            using (var board = new BoardStandIn())
            {
                board.Device.SendCommandToDevice((byte)TORRADOR8x8.Commands.SetPreviewModeCommand, new byte[] { 0x02, 0x10, 0x82, 0x90 });

                // Only the Befehl line is printed, so 0x42 shows no picture rows.
                Assert.Equal(new[] { "Befehl 0x42, Parameter: 02 10 82 90" }, board.Output());
            }
        }

        [Fact]
        public void AnswerIsReadWholeWhenItComesLateInPiecesAndKeepsAParameterBeforeAZeroChecksumByte()
        {
            // A pause of 200 milliseconds splits each answer into two pieces, so
            // SendCommandToDevice has to keep reading until the whole answer is in.
            using (var board = new BoardStandIn(200))
            {
                Assert.Equal(new byte[8], board.Device.SendCommandToDevice((byte)TORRADOR8x8.Commands.SetAllLedsCommand, new TORRADOR8x8LedMatrix().GetBytes()));
                // The answer to this one ends in the checksum bytes 0x36 0x00.
                Assert.Equal(new byte[] { 0x28 }, board.Device.SendCommandToDevice((byte)TORRADOR8x8.Commands.SetPreviewModeCommand, new byte[] { 0x28 }));
            }
        }

        [Fact]
        public void RollShowsRollingFacesAndEndsOnAFaceOfOneToSix()
        {
            using (var board = new BoardStandIn())
            {
                new TORRADOR8x8Dize(board.Device).Roll();

                var output = board.Output();
                // Every command or frame line must be 0x44, so Roll sends nothing but whole
                // pictures.
                Assert.All(output.Where(line => line.StartsWith("Befehl") || line.StartsWith("Rahmen")), line => Assert.StartsWith("Befehl 0x44", line));
                // More than one picture shows that rolling faces come before the final one.
                Assert.True(output.Count(line => line.StartsWith("Befehl 0x44")) > 1);
                // The last eight printed lines are the rows of the final face.
                var face = output.Skip(output.Count - 8).ToList();
                // Each pip lights four LEDs, so one to six pips give 4 to 24 lit.
                var lit = face.Sum(row => row.Count(led => led == '#'));
                // Every die face is a set of 2x2 pips that looks the same turned half round.
                Assert.Contains(lit, new[] { 4, 8, 12, 16, 20, 24 });
                // Reversing each row and then the row order turns the picture half round.
                Assert.Equal(face, face.Select(row => new string(row.Reverse().ToArray())).Reverse());
            }
        }
    }
}
