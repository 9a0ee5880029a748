/*
 * Runs each step inside a chain of || conditions, so a step runs only after the one before it
 * returned Succesful, and eStatus keeps whichever status stopped the chain. Out values pass
 * forward: the HEX lines go to the parser, the parser's binary and two address words go to the
 * byte-stream builder, and the block size sets the width of each printed row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MCU_BTLDR;

namespace Example
{
    /// <summary>
    /// Example caller: dotnet run --project example -- objcopy firmware.elf [STM32]
    /// Converts the ELF, parses the HEX, prints version, log and byte stream, and writes the log
    /// beside the ELF. Exits with the number of the first status other than Succesful.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] asArgs)
        {
            if (asArgs.Length < 2)
            {
                Console.Error.WriteLine("Usage: dotnet run --project example -- <objcopy> <firmware.elf> [STM32]");
                return 1;
            }
            string sElfFile = asArgs[1];
            // Only an exact third argument "STM32" selects STM32 byte order; any other text, or no
            // third argument, leaves the bytes unchanged.
            enumByteOrder eByteOrder = asArgs.Length > 2 && asArgs[2] == "STM32" ? enumByteOrder.STM32 : enumByteOrder.NoChange;
            FlashTools flashTools = new FlashTools();
            BootloaderTools bootloaderTools = new BootloaderTools();
            enumStatus eStatus;

            if ((eStatus = flashTools.fConvertElfToHex(asArgs[0], sElfFile, true)) != enumStatus.Succesful
                || (eStatus = flashTools.fReadHexFile(Path.ChangeExtension(sElfFile, "hex"), out List<string> lsLines)) != enumStatus.Succesful
                || (eStatus = flashTools.fParseHexLines(lsLines, eByteOrder, out List<byte> lbBinary, out List<string> lsLog, out ushort usExtendedLinearAddress, out ushort usFirstAddressOffset, out _)) != enumStatus.Succesful
                || (eStatus = bootloaderTools.fBootloaderByteStream(lbBinary, usExtendedLinearAddress, usFirstAddressOffset, out _, out byte[] abByteStream)) != enumStatus.Succesful
                || (eStatus = bootloaderTools.fGetBlockSize(out int iBlockSize)) != enumStatus.Succesful)
            {
                Console.WriteLine(eStatus);
                return (int)eStatus;
            }

            Console.WriteLine(new Information().fVersion());
            lsLog.ForEach(Console.WriteLine);
            // BitConverter.ToString with a count throws when fewer than iBlockSize bytes remain,
            // so this loop relies on the stream being whole blocks; with blocks of 8, a 48-byte
            // stream prints six rows such as 11 6D 61 73 70 31 21 CB.
            for (int i = 0; i < abByteStream.Length; i += iBlockSize)
            {
                Console.WriteLine(BitConverter.ToString(abByteStream, i, iBlockSize).Replace('-', ' '));
            }

            // fWriteLog refuses an existing file, so a second run on the same ELF prints
            // everything and then stops here with Error_IO_FileAlreadyExists.
            if ((eStatus = flashTools.fWriteLog(Path.ChangeExtension(sElfFile, "log"), lsLog.ToArray())) != enumStatus.Succesful)
            {
                Console.WriteLine(eStatus);
            }
            return (int)eStatus;
        }
    }
}
