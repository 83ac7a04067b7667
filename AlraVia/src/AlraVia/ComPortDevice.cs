using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace AlraVia
{
    /// <summary>
    /// Frames commands for the LED matrix, sends them on the given serial port and unpacks the
    /// reply; it never opens the port itself.
    /// </summary>
    public class ComPortDevice
    {
        private const byte STX = 2;
        private const byte ENQ = 0x10;

        private SerialPort serialPort;

        public ComPortDevice(SerialPort serialPort)
        {
            this.serialPort = serialPort;
        }

        public byte[] SendCommandToDevice(byte opcode, byte[] para)
        {
            List<byte> messageArray = new List<byte>();

            messageArray.Add(opcode);
            messageArray.AddRange(para);

            byte[] length = new byte[2];
            // The length counts opcode plus parameters before escaping, e.g. opcode with 8
            // parameter bytes gives 0x00 0x09.
            length[0] = (byte)((messageArray.Count >> 8) & 0xFF);
            length[1] = (byte)(messageArray.Count & 0xFF);

            // Length and payload are escaped before the checksum, so the CRC covers the bytes as
            // they go on the wire.
            length = this.EnqSpecialBytes(length);
            messageArray = new List<byte>(this.EnqSpecialBytes(messageArray.ToArray()));

            CRC16 crc16 = new CRC16();
            crc16.Shift(STX);
            crc16.Shift(length);
            crc16.Shift(messageArray.ToArray());

            var final = new List<byte>();
            final.Add(STX);
            final.AddRange(length);
            final.AddRange(messageArray);
            // The checksum is escaped too, since either CRC byte may equal STX or ENQ.
            final.AddRange(this.EnqSpecialBytes(crc16.CrcBytes));

            this.serialPort.Write(final.ToArray(), 0, final.Count);

            // Gives the device time to answer; the reads below go on until the whole reply is in
            // the fixed buffer, or time out.
            Thread.Sleep(TORRADOR8x8.WaitBetweenWriteAndRead);

            var readAnswer = new byte[200];
            // Unused buffer bytes stay zero; ParseReadAnswer cuts them off by the reply's length.
            int received = 0;
            byte[] values;
            do
            {
                received += this.serialPort.Read(readAnswer, received, readAnswer.Length - received);
                values = this.DeenqSpecialBytes(readAnswer.Take(received).ToArray());
            }
            // The length counts opcode plus parameters, which follow the two length bytes and
            // come before the two CRC bytes.
            while (received < readAnswer.Length && (values.Length < 2 || values.Length < ((values[0] << 8) | values[1]) + 4));

            return ParseReadAnswer(opcode, readAnswer);
        }

        public void Close()
        {
            if (this.serialPort != null && this.serialPort.IsOpen)
            {
                this.serialPort.Close();
            }
        }

        private byte[] ReadAnswerAfterCommand(byte expectedOpcode, int amountToRead)
        {
            // The extra 5 bytes leave room for STX, two length bytes and two checksum bytes around
            // the expected data.
            byte[] readData = new byte[amountToRead + 5];

            try
            {
                for (int received = 0; received < readData.Length; )
                {
                    received += serialPort.Read(readData, received, readData.Length - received);
                }

                // is there a normal message available?
                if (readData[0] == STX)
                {
                    // de-scramble (STX -> 0x10 0x82, ENQ -> 0x10 0x90)
                    readData = this.DeenqSpecialBytes(readData);

                    // is there the opcode of the requested command?
                    byte returnOpcode = readData[2];

                    // if not, the command is invalid or the bus is out of sync
                    if (returnOpcode != expectedOpcode)
                    {
                        return new byte[0];
                    }

                    return readData;
                }
                else
                {
                    // the command is invalid or the bus is out of sync
                    return new byte[0];
                }
            }
            catch 
            {
                throw new InvalidOperationException("Mit dem ausgewählten COM ist keine Verbindung möglich.");
            }
        }

        /// <summary>
        /// Any STX or ENQ byte becomes ENQ followed by the byte with bit 7 set, e.g. 0x02 becomes
        /// 0x10 0x82, so STX only ever marks a frame start.
        /// </summary>
        private byte[] EnqSpecialBytes(byte[] buffer)
        {
            List<byte> output = new List<byte>();

            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] == STX)
                {
                    output.Add(ENQ);
                    output.Add(STX + 0x80);
                }
                else
                    if (buffer[i] == ENQ)
                    {
                        output.Add(ENQ);
                        output.Add(ENQ + 0x80);
                    }
                    else
                    {
                        output.Add(buffer[i]);
                    }
            }

            return output.ToArray();
        }

        /// <summary>
        /// Reverses EnqSpecialBytes and also drops every raw STX, so the result starts at the
        /// length bytes.
        /// </summary>
        private byte[] DeenqSpecialBytes(byte[] readData)
        {
            List<byte> outputBuffer = new List<byte>();

            bool enqReceived = false;
            for (int i = 0; i < readData.Length; i++)
            {
                // start byte is never enq'ed
                if (readData[i] == STX)
                {
                    continue;
                }

                // search for enq'ed bytes
                if (readData[i] == ENQ)
                {
                    enqReceived = true;
                    continue;
                }
                else
                {
                    if (enqReceived == true)
                    {
                        // clear MSB -> NOT 0x80
                        outputBuffer.Add((byte)(readData[i] & (0xFF ^ 0x80)));
                        enqReceived = false;
                    }
                    else
                    {
                        // normal byte
                        outputBuffer.Add(readData[i]);
                    }
                }
            }

            return outputBuffer.ToArray();
        }

        /// <summary>
        /// Returns only the parameter bytes of the reply; throws if the opcode does not match the
        /// one sent.
        /// </summary>
        byte[] ParseReadAnswer(byte opcode, byte[] readAnswer)
        {
            List<byte> tempBuffer = new List<byte>(DeenqSpecialBytes(readAnswer));

            // the received opcode must match the sent one
            byte returnOpcode = tempBuffer[2];
            if (opcode != returnOpcode)
            {
                throw new InvalidOperationException(
                    string.Format("The opcodes of send and received messages do not match (send: 0x{0}, received: 0x{1}).",
                    opcode.ToString("X2"), returnOpcode.ToString("X2")));
            }

            // remove all bytes after the CRC
            int frameLength = ((tempBuffer[0] << 8) | tempBuffer[1]) + 4;
            tempBuffer.RemoveRange(frameLength, tempBuffer.Count - frameLength);

            // remove CRC
            tempBuffer.RemoveAt(tempBuffer.Count - 1);
            tempBuffer.RemoveAt(tempBuffer.Count - 1);

            // remove length and opcode (DeenqSpecialBytes already dropped STX)
            tempBuffer.RemoveAt(2);
            tempBuffer.RemoveAt(1);
            tempBuffer.RemoveAt(0);

            return tempBuffer.ToArray();
        }
    }
}
