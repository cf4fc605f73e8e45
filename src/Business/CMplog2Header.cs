/*
 * Reads and writes the fixed 128-byte header of a file that packs two other files. One constructor
 * takes the two sizes, and the other parses them from raw bytes. ToByteArray writes them back at
 * the same offsets, with the rest of the header left at zero. Each field is a 4-byte int in the
 * machine's byte order, through BitConverter.
 */
#region Using directives

using System;

#endregion

namespace SymeRex.Business
{
    public class CMplog2Header
    {
        #region Constantes

        internal const int HEADER_SIZE = 128;
        internal const int HEADER_VERSION = 1;
        internal const int HEADER_VERSION_OFFSET = 0;
        internal const int FILE_NUMBER_OFFSET = 32;
        internal const int FILE1_SIZE_OFFSET = 36;
        internal const int FILE2_SIZE_OFFSET = 40;

        #endregion

        #region members

        private int m_size1;
        private int m_size2;
        private int m_fileNumber;

        #endregion

        #region accessors

        public int File1Size { get { return m_size1; } }
        public int File2Size { get { return m_size2; } }
        public int FilesNumber { get { return m_fileNumber; } }

        #endregion

        #region constructors
        /// <summary>
        /// Creates a header describing a file that contain two other files.
        /// </summary>
        public CMplog2Header(long file1_Size, long file2_Size)
        {
            // Sizes are cast to int so that they fit the header's 4-byte fields, so callers must
            // pass sizes that fit in an int.
            m_size1 = (int)file1_Size;
            m_size2 = (int)file2_Size;
            m_fileNumber = 2;
        }

        public CMplog2Header(byte[] rawData)
        {
            // The version must equal 1, or the constructor throws. rawData needs at least 44
            // bytes, because the last field is read at offset 40, or BitConverter throws.
            if (BitConverter.ToInt32(rawData, HEADER_VERSION_OFFSET) == HEADER_VERSION)
            {
                m_fileNumber = BitConverter.ToInt32(rawData, FILE_NUMBER_OFFSET);
                m_size1 = BitConverter.ToInt32(rawData, FILE1_SIZE_OFFSET);
                m_size2 = BitConverter.ToInt32(rawData, FILE2_SIZE_OFFSET);
            }
            else
                throw new Exception(CResources.InvalidHeaderVersion);
        }

        #endregion

        #region Public methods

        public byte[] ToByteArray()
        {
            byte[] header = new byte[HEADER_SIZE];
            Array.Clear(header, 0, HEADER_SIZE);

            // Layout: version at bytes 0–3, file count at 32–35, first size at 36–39, second size
            // at 40–43.
            Buffer.BlockCopy(BitConverter.GetBytes(HEADER_VERSION), 0, header, HEADER_VERSION_OFFSET, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(m_fileNumber), 0, header, FILE_NUMBER_OFFSET, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(m_size1), 0, header, FILE1_SIZE_OFFSET, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(m_size2), 0, header, FILE2_SIZE_OFFSET, 4);
            return header;
        }
        #endregion
    }
}
