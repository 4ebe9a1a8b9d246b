/*
 * Holds the fixed values of the bootloader packet protocol that OTABootloader uses. These are the
 * command codes, which also serve as the states of its exchange, the framing bytes, a table naming
 * status codes, the keys of the payload dictionary passed to GeneratePacket, and the row chunk
 * limit.
 */
using System.Collections.Generic;

namespace Dalvotra.Models.OTA
{
    public static class BootloaderConstants
    {
        /// <summary>
        /// Each value except Idle and Failed is cast to a byte and sent as the command byte of a
        /// packet, so changing a value changes what goes on the wire.
        /// </summary>
        public enum BootloaderState
        {
            Idle = 0x00,
            EnterBootloader = 0x38,
            GetFlashSize = 0x32,
            SendData = 0x37,
            ProgramRow = 0x39,
            VerifyRow = 0x3a,
            VerifyChecksum = 0x31,
            ExitBootloader = 0x3b,
            Failed = 0xff
        }
        public const int CommandStartByte = 0x01;
        public const int CommandEndByte = 0x17;
        public static readonly Dictionary<uint, string> ErrorCodes = new Dictionary<uint, string>
        {
            { 0x00, "SUCCESS" },
            { 0x01, "ERROR_FILE" },
            { 0x02, "ERROR_EOF" },
            { 0x03, "ERROR_LENGTH" },
            { 0x04, "ERROR_DATA" },
            { 0x05, "ERROR_COMMAND" },
            { 0x06, "ERROR_DEVICE" },
            { 0x07, "ERROR_VERSION" },
            { 0x08, "ERROR_CHECKSUM" },
            { 0x09, "ERROR_ARRAY" },
            { 0x0A, "ERROR_ROW" },
            { 0x0B, "ERROR_BOOTLOADER" },
            { 0x0C, "ERROR_APPLICATION" },
            { 0x0D, "ERROR_ACTIVE" },
            { 0x0F, "ERROR_UNKNOWN" },
            { 0xff, "ERROR_ABORT" }
        };
        public const string Crc16 = "crc_16";
        public const string Checksum = "checkSum";
        public const string FlashArrayId = "flashArrayID";
        public const string RowId = "RowID";
        public const string FlashRowNumber = "flashRowNumber";
        public const string RowData = "rowData";
        /// <summary>
        /// Number of hex-byte strings sent per SendData packet; rows with more bytes than this are
        /// sent in chunks before ProgramRow.
        /// </summary>
        public const int MaxDataSize = 100;
        public const int MinDataSize = 7;
    }
}
