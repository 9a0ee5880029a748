/*
 * Checks that fBootloaderByteStream turns a binary and its two address words into 8-byte blocks:
 * one enter block, then three command blocks carrying the data length, extended linear address and
 * offset as four big-endian bytes, then data blocks of six bytes each. The high nibble of a
 * block's first byte marks its kind (1, 2 or 3), and the low nibble counts blocks.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace MCU_BTLDR.Tests
{
    public class BootloaderToolsTests
    {
        #region Variables

        private BootloaderTools gBootloaderTools = new BootloaderTools();

        #endregion

        [Fact]
        public void fBootloaderByteStream_BuildsBlocksWithCrc8()
        {
            // Seven bytes fill one data block of six and leave one byte for a second block, which
            // is padded with five zeros.
            List<byte> lbBinary = new List<byte> { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 };

            Assert.Equal(enumStatus.Succesful, gBootloaderTools.fGetBlockSize(out int iBlockSize));
            Assert.Equal(8, iBlockSize);
            Assert.Equal(enumStatus.Succesful, gBootloaderTools.fBootloaderByteStream(lbBinary, 0x0800, 0x0100, out List<byte> lbByteStream, out byte[] abByteStream));

            // CRC8 (MSB first, polynomial 0x31, init 0) worked out by hand
            byte[] abExpected =
            {
                0x11, 0x6D, 0x61, 0x73, 0x70, 0x31, 0x21, 0xCB,     // Enter bootloader
                0x22, 0x00, 0x01, 0x00, 0x00, 0x00, 0x07, 0x88,     // Entire data length
                0x23, 0x00, 0x02, 0x00, 0x00, 0x08, 0x00, 0x85,     // Extended linear address
                0x24, 0x00, 0x03, 0x00, 0x00, 0x01, 0x00, 0x68,     // Offset
                0x35, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x1A,     // Data
                0x36, 0x07, 0x00, 0x00, 0x00, 0x00, 0x00, 0x20      // Data, padded
            };
            Assert.Equal(abExpected, abByteStream);
            Assert.Equal(abExpected, lbByteStream);
        }

        [Fact]
        public void fBootloaderByteStream_CounterRunsOneToFifteenAndWrapsToOne()
        {
            // 4 command blocks and 12 data blocks
            Assert.Equal(enumStatus.Succesful, gBootloaderTools.fBootloaderByteStream(new List<byte>(new byte[72]), 0, 0, out _, out byte[] abByteStream));

            // Takes the first byte of each block and keeps its low nibble. The sixteen blocks give
            // counters 1 to 15, and the sixteenth block wraps to 1, so the counter never shows 0.
            IEnumerable<int> liCounters = abByteStream.Where((bByte, i) => i % 8 == 0).Select(bByte => bByte & 0x0F);
            Assert.Equal(Enumerable.Range(1, 15).Append(1), liCounters);
        }
    }
}
