/*
 * Runs FlashTools against real files. fMakeElf builds an ELF from raw bytes with the system
 * objcopy, and the conversion tests turn that ELF into HEX, while the reader and parser tests use
 * a fixed I32HEX record set. Results are checked as enumStatus values, out values, log lines and
 * file contents, and the refusal cases also check that an existing file is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MCU_BTLDR.Tests
{
    /// <summary>
    /// Tests of FlashTools; every test works in its own temporary folder.
    /// </summary>
    public class FlashToolsTests : IDisposable
    {
        #region Variables

        // Debian's binutils
        private const string gsObjcopy = "/usr/bin/objcopy";

        private FlashTools gFlashTools = new FlashTools();
        /// <summary>
        /// xUnit makes a new instance for each test, so this initializer creates a fresh folder per
        /// test, and Dispose removes it recursively together with every file written into it.
        /// </summary>
        private string gsFolder = Directory.CreateTempSubdirectory("mcu_btldr").FullName;

        // I32HEX: extended linear address 0x0800, data 11 22 33 44 at 0x0100 and 55 66 77 at
        // 0x0104, start linear address 0x08000123, end of file. Checksums worked out by hand.
        private static readonly string[] gasI32Hex =
        {
            ":020000040800F2",
            ":040100001122334451",
            ":03010400556677C6",
            ":0400000508000123CB",
            ":00000001FF"
        };

        #endregion

        public void Dispose()
        {
            Directory.Delete(gsFolder, true);
        }

        #region fConvertElfToHex

        [Fact]
        public void fConvertElfToHex_ConvertsElfWithoutExtensionBesideIt()
        {
            // A name without a dot gets .hex appended in its own folder
            string sElfFile = fMakeElf(new byte[] { 0x01, 0x02, 0x03, 0x04 });

            Assert.Equal(enumStatus.Succesful, gFlashTools.fConvertElfToHex(gsObjcopy, sElfFile, false));

            // The data record's checksum is 04+00+00+00+01+02+03+04 = 0x0E, and 0x100 minus 0x0E
            // gives F2; no address record comes before it.
            Assert.Equal(new[] { ":0400000001020304F2", ":00000001FF" }, File.ReadAllLines(sElfFile + ".hex"));
        }

        [Fact]
        public void fConvertElfToHex_ErrorPaths()
        {
            string sElfFile = fMakeElf(new byte[] { 0x01 });
            string sHexFile = sElfFile + ".hex";

            Assert.Equal(enumStatus.Error_Convert_ExternalToolNotFound, gFlashTools.fConvertElfToHex(Path.Combine(gsFolder, "no_objcopy"), sElfFile, true));
            Assert.Equal(enumStatus.Error_IO_FileNotFound, gFlashTools.fConvertElfToHex(gsObjcopy, Path.Combine(gsFolder, "missing.elf"), true));

            // With the third argument false, an existing HEX beside the ELF makes the conversion
            // fail, and the file's contents stay as written.
            File.WriteAllText(sHexFile, "kept");
            Assert.Equal(enumStatus.Error_IO_FileAlreadyExists, gFlashTools.fConvertElfToHex(gsObjcopy, sElfFile, false));
            Assert.Equal("kept", File.ReadAllText(sHexFile));
        }

        #endregion

        #region fReadHexFile

        [Fact]
        public void fReadHexFile_ReadsLinesAndReportsMissingFile()
        {
            string sFile = Path.Combine(gsFolder, "fw.hex");
            File.WriteAllLines(sFile, gasI32Hex);

            Assert.Equal(enumStatus.Succesful, gFlashTools.fReadHexFile(sFile, out List<string> lsLines));
            Assert.Equal(gasI32Hex, lsLines);

            Assert.Equal(enumStatus.Error_IO_FileNotFound, gFlashTools.fReadHexFile(Path.Combine(gsFolder, "missing.hex"), out lsLines));
            // A missing file still yields an empty list, not null.
            Assert.Empty(lsLines);
        }

        #endregion

        #region fParseHexLines

        [Fact]
        public void fParseHexLines_I32Hex()
        {
            Assert.Equal(enumStatus.Succesful, gFlashTools.fParseHexLines(new List<string>(gasI32Hex), enumByteOrder.NoChange, out List<byte> lbBinary, out List<string> lsLog, out ushort usExtendedLinearAddress, out ushort usFirstAddressOffset, out uint uiStartLinearAddress));

            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77 }, lbBinary);
            // The extended linear address comes from the type 04 record, and the first address
            // offset is the address of the first data record, 0x0100, not the later 0x0104.
            Assert.Equal(0x0800, usExtendedLinearAddress);
            Assert.Equal(0x0100, usFirstAddressOffset);
            Assert.Equal(0x08000123u, uiStartLinearAddress);

            // One line a record, then the summary
            Assert.Equal(gasI32Hex.Length + 7, lsLog.Count);
            // Log index 1 belongs to the first data record: it holds the record's raw text, then
            // its decoded type, address and byte count.
            Assert.StartsWith(gasI32Hex[1], lsLog[1]);
            Assert.EndsWith("RecordType='Data record' Address='0x0100' ByteCount='4'", lsLog[1]);
            // The seven summary lines start at index 5, right after the five record lines. The
            // first starts with a newline, and the text, including the spelling Extened, must
            // match exactly.
            Assert.Equal(new[]
            {
                Environment.NewLine + "Conversion was successful.",
                "HEX file type is I32HEX.",
                "Count of data bytes is 7.",
                "Extened linear address is 0x0800.",
                "Offset is 0x0100.",
                "Start linear address is 0x08000123.",
                "Byte order of output binary list has not been changed."
            }, lsLog.GetRange(gasI32Hex.Length, 7));
        }

        [Fact]
        public void fParseHexLines_Stm32ReversesGroupsOfFourAndKeepsTrailingBytes()
        {
            Assert.Equal(enumStatus.Succesful, gFlashTools.fParseHexLines(new List<string>(gasI32Hex), enumByteOrder.STM32, out List<byte> lbBinary, out List<string> lsLog, out _, out _, out _));

            // STM32 order reverses each full group of four bytes, so 11 22 33 44 becomes 44 33 22
            // 11, while the trailing 55 66 77 form no full group and keep their order.
            Assert.Equal(new byte[] { 0x44, 0x33, 0x22, 0x11, 0x55, 0x66, 0x77 }, lbBinary);
            Assert.Equal("Byte order of output binary list has been changed to STM32's byte order.", lsLog[lsLog.Count - 1]);
        }

        [Theory]
        [InlineData(enumStatus.Error_HEX_ChecksumWrong, new[] { ":020000040800F3" })]
        [InlineData(enumStatus.Error_HEX_WrongStartCode, new[] { "020000040800F2" })]
        [InlineData(enumStatus.Error_HEX_WrongStartCode, new[] { ":00000001FF", "" })]
        [InlineData(enumStatus.Error_HEX_NoAscendingOrder, new[] { ":040100001122334451", ":03010800556677C2" })]
        [InlineData(enumStatus.Error_HEX_EndOfRecordAmbiguous, new[] { ":00000001FF", ":00000001FF" })]
        [InlineData(enumStatus.Error_HEX_RecordTypeUnknown, new[] { ":00000006FA" })]
        [InlineData(enumStatus.Error_HEX_DataLineLengthWrong, new[] { ":0200000408F2" })]
        [InlineData(enumStatus.Error_HEX_AsciiParsingFailed, new[] { ":020000040G00F2" })]
        public void fParseHexLines_BadRecordGivesItsStatus(enumStatus eExpected, string[] asLines)
        {
            Assert.Equal(eExpected, gFlashTools.fParseHexLines(new List<string>(asLines), enumByteOrder.NoChange, out _, out _, out _, out _, out _));
        }

        #endregion

        #region fWriteLog

        [Fact]
        public void fWriteLog_WritesLinesAndRefusesExistingFile()
        {
            string sFile = Path.Combine(gsFolder, "fw.log");

            Assert.Equal(enumStatus.Succesful, gFlashTools.fWriteLog(sFile, new[] { "first", "second" }));
            Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(sFile));

            // The refused second call leaves the first contents in place.
            Assert.Equal(enumStatus.Error_IO_FileAlreadyExists, gFlashTools.fWriteLog(sFile, new[] { "other" }));
            Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(sFile));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Makes an ELF file named "firmware" (no extension) that holds the given bytes.
        /// </summary>
        private string fMakeElf(byte[] abData)
        {
            string sBinFile = Path.Combine(gsFolder, "firmware.bin");
            string sElfFile = Path.Combine(gsFolder, "firmware");
            File.WriteAllBytes(sBinFile, abData);

            using Process p = Process.Start(gsObjcopy, new[] { "-I", "binary", "-O", "elf32-little", sBinFile, sElfFile });
            p.WaitForExit();
            // Asserting exit code 0 makes a missing or failing objcopy stop the test here rather
            // than inside FlashTools.
            Assert.Equal(0, p.ExitCode);
            return sElfFile;
        }

        #endregion
    }
}
