/*
 * Declares the status codes returned by the library's operations, the bootloader command codes, a
 * byte-order choice and the CRC-8 polynomials.
 */
namespace MCU_BTLDR
{
    #region Enumerations

    /// <summary>
    /// Succesful is zero; every other value names a specific error, grouped by the prefix of its
    /// area.
    /// </summary>
    public enum enumStatus
    {
        Succesful = 0,
        Exception = 1,
        Error_Convert_ExternalToolNotFound = 2,
        Error_Convert_NoOutputFileCreated = 3,
        Error_IO_FileNotFound = 4,
        Error_IO_FileAlreadyExists = 5,
        Error_MCU_FileSizeWrong = 6,
        Error_MCU_WrongMagicNumber = 7,
        Error_MCU_VersionNotSupported = 8,
        Error_MCU_CRC32Wrong = 9,
        Error_HEX_WrongStartCode = 10,
        Error_HEX_AsciiParsingFailed = 11,
        Error_HEX_DataLineLengthWrong = 12,
        Error_HEX_RecordTypeUnknown = 13,
        Error_HEX_ChecksumWrong = 14,
        Error_HEX_NoAscendingOrder = 15,
        Error_HEX_EndOfRecordAmbiguous = 16,
        Error_HEX_ExtendedSegmentAddressAmbiguous = 17,
        Error_HEX_StartSegmentAddressAmbigious = 18,
        Error_HEX_ExtendedLinearAddressAmbigious = 19,
        Error_HEX_StartLinearAddressAmbigious = 20,
        Error_HEX_ExtendedSegmentAddressNotSupported = 21,
        Error_HEX_StartSegmentAddressNotSupported = 22,
        Error_Stream_BlockSizeNotSupported = 23,
        Error_Bootloader_NoStream = 24,
        Error_Bootloader_Response_Timeout = 25,
        Error_Bootloader_Response_Checksum = 26,
        Error_Bootloader_Response_MicrocontrollerError = 27
    }

    /// <summary>
    /// These values are shifted into the high nibble of each frame's first byte, so they must stay
    /// below 16.
    /// </summary>
    public enum enumCommands : byte
    {
        EnterBootloader = 0x01,
        SetParameter = 0x02,
        TransmitData = 0x03
    }

    public enum enumByteOrder
    {
        NoChange,
        STM32
    }

    internal enum enumCRC8Polynomial
    {
        CRC8 = 0xD5,         // not used
        CRC8_CCITT = 0x07,   // not used
        /// <summary>
        /// The polynomial BootloaderTools uses for every frame checksum.
        /// </summary>
        CRC8_DALLASMAXIM = 0x31,
        CRC8_SAEJ1850 = 0x1D,   // not used
        CRC8_WCDMA = 0x9B    // not used
    }

    #endregion
}
