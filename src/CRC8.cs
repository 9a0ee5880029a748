/*
 * Computes a CRC-8 over a byte range using a 256-entry lookup table built for the chosen
 * polynomial. It starts at zero, processes bits most significant first and applies no final XOR.
 * The table is rebuilt on every call to fCRC8.
 */
using System;

namespace MCU_BTLDR
{
    internal class CRC8
    {

        #region Public methods

        /// <summary>
        /// CRC8 calculation.
        /// </summary>
        /// <param name="abInputData">Input data.</param>
        /// <param name="iStartIndex">Index of the first byte.</param>
        /// <param name="iLength">Count of bytes.</param>
        /// <param name="ePolynomial">Polynomial to use.</param>
        public byte fCRC8(byte[] abInputData, int iStartIndex, int iLength, enumCRC8Polynomial ePolynomial)
        {
            byte[] abCRC8Table = fBuildCRC8Table(ePolynomial);
            int iCounter;
            byte bCalculatedCRC = 0;
            for (iCounter = 0; iCounter < iLength; iCounter++)
            {
                // Each step XORs the running CRC with the next byte and replaces it with that
                // table entry.
                bCalculatedCRC = abCRC8Table[bCalculatedCRC ^ abInputData[iStartIndex + iCounter]];
            }
            return bCalculatedCRC;
        }

        #endregion

        #region Private methods

        private byte[] fBuildCRC8Table(enumCRC8Polynomial ePolynomial)
        {
            byte[] abCRC8Table = new byte[256];
            {
                int tempInt;
                int ii;
                int i;

                // Calculate everything
                for (ii = 0; ii < 256; ii++)
                {
                    tempInt = ii;
                    for (i = 0; i < 8; i++)
                    {
                        // Bits pushed above bit 7 only move further up, so they never affect this
                        // test, and the byte cast at storage drops them.
                        if ((tempInt & 0x80) != 0)
                        {
                            // Example with 0x31: entry 1 reaches 0x80 after seven shifts, then
                            // becomes 0x100 ^ 0x31 = 0x131, stored as 0x31.
                            tempInt = (tempInt << 1) ^ (int)ePolynomial;
                        }
                        else
                        {
                            tempInt = tempInt << 1;
                        }
                    }
                    abCRC8Table[ii] = (byte)tempInt;
                }
            }
            return abCRC8Table;
        }

        #endregion
    }
}
