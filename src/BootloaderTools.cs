/*
 * Turns a program image into the bootloader's stream of fixed-size frames: an enter-bootloader
 * frame, three set-parameter frames (data length, extended linear address, offset), then one data
 * frame per giBDataSize-byte chunk. The three fBuildCommand overloads and fCommandAndCounter share
 * one rolling counter passed by ref, so frames must be built in stream order. Each frame's first
 * byte packs the command in the high nibble and the counter in the low nibble. fPaddingAndChecksum
 * zero-pads each frame to giBlockSize - 1 bytes and appends a CRC-8 of the frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MCU_BTLDR
{
    public class BootloaderTools
    {

        #region Internal types

        /// <summary>
        /// Bootloader parameter IDs.
        /// </summary>
        private enum enumParameters : byte
        {
            EntireDataLength = 0x01,
            ExtendedLinearAddress = 0x02,
            Offset = 0x03,
        }

        #endregion

        #region Variables

        /// <summary>
        /// Total frame length in bytes, CRC included.
        /// </summary>
        private int giBlockSize = 8;
        /// <summary>
        /// Payload bytes per data frame: the block size minus the command/counter byte and the CRC
        /// byte.
        /// </summary>
        private int giBDataSize = 6;
        private CRC8 crc8 = new CRC8();

        #endregion


        #region Public methods

        /// <summary>
        /// Always succeeds and reports the frame size.
        /// </summary>
        public enumStatus fGetBlockSize(out int iBlockSize)
        {
            iBlockSize = giBlockSize;
            return enumStatus.Succesful;
        }


        /// <summary>
        /// Creates a byte stream according to MCU_BTLDR byte stream.
        /// </summary>
        /// <param name="lbBinary">The program code.</param>
        /// <param name="usExtendedLinearAddress">HEX's Extended linear address.</param>
        /// <param name="usOffset">HEX's first data address.</param>
        /// <param name="lbByteStream">The created byte stream as list.</param>
        /// <param name="abByteStream">The created byte stream as array.</param>
        /// <returns>Succesful or failed.</returns>
        public enumStatus fBootloaderByteStream(List<byte> lbBinary, ushort usExtendedLinearAddress, ushort usOffset, out List<byte> lbByteStream, out byte[] abByteStream)
        {
            lbByteStream = new List<byte>();
            // Gives the out array an empty value so that the early error return still leaves both
            // outputs assigned.
            abByteStream = lbByteStream.ToArray();

            // Needed for command creation
            int ii;
            int iBlocks;
            byte bCounter = 1;          // Must be between 1 and 15 - 0 means error for bootloader

            // Check block size
            if (giBlockSize < 8 || giBlockSize > 255)
            {
                return enumStatus.Error_Stream_BlockSizeNotSupported;
            }

            // Enter bootloader
            lbByteStream.AddRange(fBuildCommand(enumCommands.EnterBootloader, ref bCounter));

            // Set parameters
            lbByteStream.AddRange(fBuildCommand(enumParameters.EntireDataLength, (uint)lbBinary.Count, ref bCounter));
            // The ushort widens to uint, so it is sent as four big-endian bytes, the upper two
            // zero.
            lbByteStream.AddRange(fBuildCommand(enumParameters.ExtendedLinearAddress, usExtendedLinearAddress, ref bCounter));
            lbByteStream.AddRange(fBuildCommand(enumParameters.Offset, usOffset, ref bCounter));

            // Blocks
            iBlocks = lbBinary.Count / giBDataSize;
            // Rounds up so a partial last chunk gets its own frame, e.g. 13 bytes gives 13 / 6 =
            // 2, plus 1 for the remainder, so 3 frames.
            if (lbBinary.Count % giBDataSize > 0)
            {
                iBlocks++;
            }
            for (ii = 0; ii < iBlocks; ii++)
            {
                lbByteStream.AddRange(fBuildCommand(lbBinary, ii * giBDataSize, ref bCounter));
            }

            abByteStream = lbByteStream.ToArray();

            return enumStatus.Succesful;
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Enter frame: command byte plus a fixed six-byte payload fills 7 bytes, so with 8-byte
        /// blocks no padding is added before the CRC.
        /// </summary>
        private List<byte> fBuildCommand(enumCommands eCommand, ref byte bCounter)
        {
            List<byte> lb = new List<byte>();

            lb.Add(fCommandAndCounter(eCommand, ref bCounter));
            lb.Add(0x6D); // m
            lb.Add(0x61); // a
            lb.Add(0x73); // s
            lb.Add(0x70); // p
            lb.Add(0x31); // 1
            lb.Add(0x21); // !

            fPaddingAndChecksum(ref lb);

            return lb;
        }


        /// <summary>
        /// Parameter frame: command byte, a zero byte, the parameter ID, and the value most
        /// significant byte first, 7 bytes before the CRC.
        /// </summary>
        private List<byte> fBuildCommand(enumParameters eParameter, uint uiValue, ref byte bCounter)
        {
            List<byte> lb = new List<byte>();

            lb.Add(fCommandAndCounter(enumCommands.SetParameter, ref bCounter));
            lb.Add(0x00);
            lb.Add((byte)eParameter);
            lb.Add((byte)(uiValue >> 24));
            lb.Add((byte)(uiValue >> 16));
            lb.Add((byte)(uiValue >> 8));
            lb.Add((byte)uiValue);

            fPaddingAndChecksum(ref lb);

            return lb;
        }


        /// <summary>
        /// Copies at most giBDataSize bytes from iStart; the last chunk may be shorter and is then
        /// zero-padded, e.g. 1 data byte of 13 gets 5 zero bytes.
        /// </summary>
        private List<byte> fBuildCommand(List<byte> lbData, int iStart, ref byte bCounter)
        {
            List<byte> lb = new List<byte>();

            // Check how many bytes can be copied
            int iBytesToCopy = lbData.Count - iStart;
            if (iBytesToCopy > giBDataSize)
            {
                iBytesToCopy = giBDataSize;
            }

            lb.Add(fCommandAndCounter(enumCommands.TransmitData, ref bCounter));

            for (int i = 0; i < iBytesToCopy; i++)
            {
                lb.Add(lbData[iStart + i]);
            }

            fPaddingAndChecksum(ref lb);

            return lb;
        }


        /// <summary>
        /// Example: TransmitData (3) with counter 5 gives 0x35 and leaves the counter at 6; counter
        /// 15 gives 0x3F and wraps the counter to 1.
        /// </summary>
        private byte fCommandAndCounter(enumCommands eCommand, ref byte bCounter)
        {
            byte bCounterAndCommand = 0;

            // Create command&counter byte
            bCounterAndCommand = (byte)((byte)eCommand << 4);
            bCounterAndCommand = (byte)(bCounterAndCommand | bCounter);
            bCounter++;

            // Counter must not be 0
            if (bCounter > 15)
            {
                bCounter = 1;
            }

            return bCounterAndCommand;
        }

        /// <summary>
        /// If the frame already holds giBlockSize - 1 bytes or more, the count is zero or negative
        /// and no padding is added; the CRC covers every byte before it.
        /// </summary>
        private void fPaddingAndChecksum(ref List<byte> lb)
        {
            // Padding
            int iPaddingCount = giBlockSize - lb.Count - 1;
            for (int i = 0; i < iPaddingCount; i++)
            {
                lb.Add(0x00);
            }

            // CRC
            lb.Add(crc8.fCRC8(lb.ToArray(), 0, lb.Count, enumCRC8Polynomial.CRC8_DALLASMAXIM));
        }

        #endregion
    }
}
