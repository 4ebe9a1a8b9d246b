/*
 * Drives a device through a firmware update, row by row from a parsed update file, as a state
 * machine whose bootloaderState is the command last sent. StartBootloader sends the first packet,
 * and each reply raised by the device's OnRecievedBootloaderMessage event is read according to
 * that state. The reader then sets the next state and calls ProcessOutgoingBootloaderMessage to
 * build and send the matching packet. The order is EnterBootloader, GetFlashSize, then per row any
 * SendData chunks, ProgramRow and VerifyRow, then VerifyChecksum and ExitBootloader. The state,
 * currentIndex and currentRowDataArray are shared by both paths, so each packet expects exactly
 * one reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Dalvotra.Interfaces;

namespace Dalvotra.Models.OTA
{
    public class OTABootloader
    {
        /// <summary>
        /// Start and end values taken big-endian from bytes 4-5 and 6-7 of the GetFlashSize reply.
        /// </summary>
        public struct FlashSize
        {
            public int start;
            public int end;
        }

        public event OTAStatusUpdated OnOtaStatusUpdated;
        /// <summary>
        /// The command most recently sent, which also decides how the next reply is read; Failed
        /// ends the exchange because neither switch has a case for it.
        /// </summary>
        private BootloaderConstants.BootloaderState bootloaderState;
        private IOTABootloadable otaDevice;
        /// <summary>
        /// Index into otaFile.dataPayloads of the row being sent; it advances only after a
        /// VerifyRow reply passes VerifyChecksum.
        /// </summary>
        private int currentIndex;
        private int currentArrayId;
        private int currentRowNumber;
        private bool  writeRowDataSuccess;
        private bool writePacketSuccess;
        private string ChecksumType = BootloaderConstants.Checksum;
        private OTAFileManager.OTAFile otaFile;
        /// <summary>
        /// Remaining hex-byte strings of the current row. It is the row payload's own list, not a
        /// copy, so SendData's RemoveRange trims that payload's dataArray in place.
        /// </summary>
        private List<string> currentRowDataArray = new List<string>();
        private FlashSize flashSize = new FlashSize { start = 0, end = 0};
        /// <summary>
        /// Set once the ExitBootloader reply arrives, so any later messages are dropped.
        /// </summary>
        private bool ignoreMessages = false;

        public OTABootloader(OTAFileManager.OTAFile otaFile, IOTABootloadable device)
        {
            otaDevice = device;
            this.otaFile = otaFile;
            // Replies reach the state machine as soon as the object exists; until StartBootloader
            // runs the state is the default Idle, which no receive case handles.
            otaDevice.OnRecievedBootloaderMessage += OtaDevice_OnRecievedBootloaderMessage;
        }

        private void OtaDevice_OnRecievedBootloaderMessage(byte[] message)
        {
            ProcessRecievedBootloaderMessage(message);
        }

        public void StartBootloader() {
            // Blocks the calling thread for five seconds before the first packet is sent.
            System.Threading.Thread.Sleep(5000);
            Console.WriteLine("OTABootloader: Begin ota bootloader");

            bootloaderState = BootloaderConstants.BootloaderState.EnterBootloader;
            ProcessOutgoingBootloaderMessage();
        }

        /// <summary>
        /// Builds and sends the packet for the current bootloaderState from the row at
        /// currentIndex; Idle and Failed have no case here and send nothing.
        /// </summary>
        private void ProcessOutgoingBootloaderMessage()
        {
            var message = new List<byte>();
            var data = new Dictionary<string, object>();

            OTAFileManager.DataPayload dataClosures;

            switch (bootloaderState)
            {
                case BootloaderConstants.BootloaderState.EnterBootloader:
                    // int.Parse reads the two header characters as decimal, so a non-digit
                    // checksum type throws here; any value above zero selects crc_16.
                    if (int.Parse(otaFile.header.checksumType) > 0)
                        ChecksumType = BootloaderConstants.Crc16;
                    else
                        ChecksumType = BootloaderConstants.Checksum;
                    // Enter, VerifyChecksum and Exit carry no payload, so their length field is
                    // zero and only the checksum and end byte follow the length.
                    message = GeneratePacket(0x00, null, bootloaderState);
                    Console.WriteLine("OTABootloader:Enter Bootloader");

                    otaDevice.SendBootloaderMessage(message.ToArray());
                    break;
                case BootloaderConstants.BootloaderState.GetFlashSize:
                    Console.WriteLine("OTABootloader: Get Flash Size");
                    // Sent only once, while currentIndex is still 0; the flash size and array id
                    // are not fetched again for later rows.
                    dataClosures = otaFile.dataPayloads[currentIndex];
                    data[BootloaderConstants.FlashArrayId] = dataClosures.arrayId;
                    currentArrayId = int.Parse(dataClosures.arrayId);
                    message = GeneratePacket(0x01, data, bootloaderState);

                    otaDevice.SendBootloaderMessage(message.ToArray());
                    break;
                case BootloaderConstants.BootloaderState.SendData:
                    Console.WriteLine($"OTABootloader: Send data {currentRowDataArray.Count()}");
                    dataClosures = otaFile.dataPayloads[currentIndex];
                    var sendMessageList = new List<string>();
                    if (currentRowDataArray.Count < BootloaderConstants.MaxDataSize)
                    {
                        sendMessageList = currentRowDataArray.GetRange(0, currentRowDataArray.Count - 1);
                    }
                    else
                    {
                        // Each chunk takes the first MaxDataSize byte strings, and the RemoveRange
                        // below drops the same count, so the row is consumed from the front. For a
                        // 256-byte row, two chunks of 100 leave 56 bytes for ProgramRow.
                        sendMessageList = currentRowDataArray.GetRange(0, BootloaderConstants.MaxDataSize);
                    }

                    data["flashArrayID"] = dataClosures.arrayId; //FlashArrayId
                    data["flashRowNumber"] = dataClosures.rowNumber;
                    data["rowData"] = sendMessageList;

                    // The length field is MaxDataSize here, and a SendData payload carries no
                    // array id or row number, only data bytes.
                    message = GeneratePacket(BootloaderConstants.MaxDataSize, data, bootloaderState);

                    if (currentRowDataArray.Count < BootloaderConstants.MaxDataSize)
                    {
                        currentRowDataArray.RemoveRange(0, currentRowDataArray.Count - 1);
                    }
                    else
                    {
                        currentRowDataArray.RemoveRange(0, BootloaderConstants.MaxDataSize);
                    }
                    otaDevice.SendBootloaderMessage(message.ToArray());
                    break;

                case BootloaderConstants.BootloaderState.ProgramRow:
                    dataClosures = otaFile.dataPayloads[currentIndex];
                    double currentStatus = (double)currentIndex / (double)otaFile.dataPayloads.Count;
                    data["flashArrayID"] = dataClosures.arrayId;
                    data["flashRowNumber"] = dataClosures.rowNumber;
                    data["rowData"] = currentRowDataArray;

                    // Length counts the array id byte and the two row-number bytes that
                    // GeneratePacket puts before the data, so 56 remaining bytes give 59.
                    message = GeneratePacket(currentRowDataArray.Count() + 3, data, bootloaderState);

                    // Progress is the share of rows already verified, reported before this row is
                    // programmed; with 12 rows and currentIndex 3 it reports 25.
                    var status = ((float)currentIndex / (float)otaFile.dataPayloads.Count()) * 100;
                    OnOtaStatusUpdated?.Invoke((int)Math.Round(status));

                    Console.WriteLine($"OTABootloader: Program row status = {status}");

                    otaDevice.SendBootloaderMessage(message.ToArray());
                    break;
                case BootloaderConstants.BootloaderState.VerifyRow:
                    dataClosures = otaFile.dataPayloads[currentIndex];
                    data["flashArrayID"] = dataClosures.arrayId;
                    data["flashRowNumber"] = dataClosures.rowNumber;
                    // VerifyRow sends only the array id and row number, and the length 3 covers
                    // those three bytes.
                    message = GeneratePacket(0x03, data, bootloaderState);
                    Console.WriteLine("OTABootloader: Verify row");
                    otaDevice.SendBootloaderMessage(message.ToArray());
                    break;
                case BootloaderConstants.BootloaderState.VerifyChecksum:
                    message = GeneratePacket(0x00, null, bootloaderState);
                    Console.WriteLine("OTABootloader: Verify checksum");
                    otaDevice.SendBootloaderMessage(message.ToArray());
                    break;

                case BootloaderConstants.BootloaderState.ExitBootloader:
                    message = GeneratePacket(0x00, null, bootloaderState);
                    Console.WriteLine("OTABootloader: Exit bootloader");
                    otaDevice.SendBootloaderMessage(message.ToArray());
                    break;
            }
        }

        /// <summary>
        /// Reads a device reply according to the command last sent, then moves the state on and
        /// sends the next packet. A failed check sets Failed and sends nothing, which halts the
        /// exchange.
        /// </summary>
        private void ProcessRecievedBootloaderMessage(byte[] dataBytes)
        {
            // After ExitBootloader has been answered, every message is dropped.
            if (ignoreMessages) return;

            switch (bootloaderState)
            {
                case BootloaderConstants.BootloaderState.EnterBootloader:
                    if (bootloaderState == BootloaderConstants.BootloaderState.GetFlashSize) {
                        return;
                    }
                    Console.WriteLine("OTABootloader: Recieve enter bootloader");

                    // Proceeds only if the silicon id and revision reported by the device match
                    // the update file's header.
                    if (VerifySiliconIdandRevision(dataBytes))
                    {
                        bootloaderState = BootloaderConstants.BootloaderState.GetFlashSize;
                        ProcessOutgoingBootloaderMessage();
                    }
                    else
                    {
                        // A mismatch sets Failed without sending anything, so the update stops
                        // here.
                        bootloaderState = BootloaderConstants.BootloaderState.Failed;
                    }
                    break;
                case BootloaderConstants.BootloaderState.GetFlashSize:
                    Console.WriteLine("OTABootloader: Recieve get flash size");
                    // Start and end are 16-bit big-endian values from reply bytes 4-5 and 6-7, so
                    // the reply must hold at least 8 bytes; bytes 00 10 01 FF give start 16 and
                    // end 511.
                    flashSize.start = dataBytes[4] << 8 | dataBytes[5];
                    flashSize.end = dataBytes[6] << 8 | dataBytes[7];
                    var dataClosures = otaFile.dataPayloads[currentIndex];
                    currentRowDataArray = dataClosures.dataArray;

                    // Rows longer than MaxDataSize go out in SendData chunks first; shorter rows
                    // are programmed in a single ProgramRow packet.
                    if (currentRowDataArray.Count > BootloaderConstants.MaxDataSize)
                    {
                        bootloaderState = BootloaderConstants.BootloaderState.SendData;
                        ProcessOutgoingBootloaderMessage();
                    }
                    else
                    {
                        bootloaderState = BootloaderConstants.BootloaderState.ProgramRow;
                        ProcessOutgoingBootloaderMessage();
                    }

                    break;
                case BootloaderConstants.BootloaderState.SendData:
                    Console.WriteLine($"OTABootloader: Recieve send data");
                    // Chunking continues while more than MaxDataSize bytes remain; the last 1 to
                    // 100 bytes travel in the ProgramRow packet.
                    if (currentRowDataArray.Count > BootloaderConstants.MaxDataSize)
                    {
                        ProcessOutgoingBootloaderMessage();
                    }
                    else
                    {
                        bootloaderState = BootloaderConstants.BootloaderState.ProgramRow;
                        ProcessOutgoingBootloaderMessage();
                    }
                    break;
                case BootloaderConstants.BootloaderState.ProgramRow:
                    Console.WriteLine("OTABootloader: Recieve program row");
                    // Byte 1 of the reply is read as a status, and anything but zero stops the
                    // update.
                    if (dataBytes[1] != 0)
                    {
                        writeRowDataSuccess = false;
                        bootloaderState = BootloaderConstants.BootloaderState.Failed;
                        break;
                    }
                    writeRowDataSuccess = true;
                    bootloaderState = BootloaderConstants.BootloaderState.VerifyRow;
                    
                    ProcessOutgoingBootloaderMessage();

                    break;
                case BootloaderConstants.BootloaderState.VerifyRow:
                    Console.WriteLine("OTABootloader: Recieve verify row");
                    if (!VerifyChecksum(dataBytes))
                    {
                        bootloaderState = BootloaderConstants.BootloaderState.Failed;
                        break;
                    }
                    // The row is done, so the next payload is taken; after the last row the whole
                    // image checksum is checked.
                    currentIndex++;
                    if (currentIndex < otaFile.dataPayloads.Count())
                    {
                        var nextClosures = otaFile.dataPayloads[currentIndex];
                        // Each new row repeats the chunk-or-program choice made for the first row
                        // and skips GetFlashSize.
                        currentRowDataArray = nextClosures.dataArray;

                        if (currentRowDataArray.Count > BootloaderConstants.MaxDataSize)
                        {
                            bootloaderState = BootloaderConstants.BootloaderState.SendData;
                            ProcessOutgoingBootloaderMessage();
                        }
                        else
                        {
                            bootloaderState = BootloaderConstants.BootloaderState.ProgramRow;
                            ProcessOutgoingBootloaderMessage();
                        }
                    }
                    else
                    {
                        bootloaderState = BootloaderConstants.BootloaderState.VerifyChecksum;
                        ProcessOutgoingBootloaderMessage();
                    }
                    break;
                case BootloaderConstants.BootloaderState.VerifyChecksum:
                    Console.WriteLine("OTABootloader: Recieve verify checksum");
                    // A zero in reply byte 4 is treated as a failed image checksum.
                    if (dataBytes[4] == 0)
                    {
                        bootloaderState = BootloaderConstants.BootloaderState.Failed;
                        break;
                    }
                    bootloaderState = BootloaderConstants.BootloaderState.ExitBootloader;
                    ProcessOutgoingBootloaderMessage();
                    break;

                case BootloaderConstants.BootloaderState.ExitBootloader:
                    Console.WriteLine("Bootloader Finished, Stop writing");
                    // Exit is the last step, and no further packet is sent.
                    ignoreMessages = true;
                    break;
            }
        }

        /// <summary>
        /// Frames one command packet: start byte, command byte, 16-bit little-endian length,
        /// payload, a 16-bit little-endian checksum over everything before it, then the end byte.
        /// DataLength is written as given, not measured from the payload, so callers must pass the
        /// right count.
        /// </summary>
        private List<byte> GeneratePacket(int DataLength, Dictionary<string, object> data, BootloaderConstants.BootloaderState state)
        {
            var message = new List<byte>();
            message.Add(BootloaderConstants.CommandStartByte);
            message.Add((byte)state);
            // The length goes low byte first, so 259 becomes 03 01.
            message.Add((byte)(DataLength & 0xff));
            message.Add((byte)(DataLength >> 8));
            if (state == BootloaderConstants.BootloaderState.GetFlashSize)
            {
                message.AddRange(StringToByteArray(data[BootloaderConstants.FlashArrayId] as string));
            }
            if (state == BootloaderConstants.BootloaderState.ProgramRow || state == BootloaderConstants.BootloaderState.VerifyRow)
            {
                message.AddRange(StringToByteArray(data[BootloaderConstants.FlashArrayId] as string));
                // The row number string holds two bytes, high first, and they are sent swapped,
                // low first; "0102" goes out as 02 01.
                var rowBytes = StringToByteArray(data[BootloaderConstants.FlashRowNumber] as string);
                message.Add(rowBytes[1]);
                message.Add(rowBytes[0]);
            }

            if (state == BootloaderConstants.BootloaderState.SendData ||
                state == BootloaderConstants.BootloaderState.ProgramRow)
            {
                foreach (string d in data[BootloaderConstants.RowData] as List<string>)
                {
                    message.AddRange(StringToByteArray(d));
                }
            }
            // The checksum covers the start byte, command, length and payload, but not the end
            // byte.
            var checksum = ComputeChecksum(message, BootloaderConstants.Checksum);

            // The checksum is sent low byte first, like the length.
            message.Add((byte)(checksum & 0xff));
            message.Add((byte)(checksum >> 8));


            message.Add(BootloaderConstants.CommandEndByte);
            return message;
        }

        /// <summary>
        /// Checks a VerifyRow reply. Byte 4 must equal the low byte of the sum of the row's file
        /// checksum, array id, both row-number bytes and both data-length bytes.
        /// </summary>
        bool VerifyChecksum(byte[] data)
        {
            byte otaFileChecksum = data[4];
            foreach (var b in data)
            {
                Console.WriteLine($"Data byte {b:X2}");
            }
            var dataPayload = otaFile.dataPayloads[currentIndex];
            byte checkSumv1 = OTABootloader.StringToByteArray(dataPayload.checksumOta)[0];
            byte arryvID = OTABootloader.StringToByteArray(dataPayload.arrayId)[0];
            byte[] rowNumberCal = OTABootloader.StringToByteArray(dataPayload.rowNumber);
            byte[] dataLenCal = OTABootloader.StringToByteArray(dataPayload.dataLength);
            // The byte cast keeps the sum modulo 256; file checksum 10, array 00, row 00 05 and
            // length 00 40 (all hex) give 55.
            byte computedCS = (byte)(checkSumv1 + arryvID + rowNumberCal[0] + rowNumberCal[1]
                                 + dataLenCal[0] + dataLenCal[1]);

            Console.WriteLine($"CeckSum Computed: {computedCS:X} from, {checkSumv1:X2} {arryvID:X2} {rowNumberCal[0]:X2} {rowNumberCal[1]:X2} {dataLenCal[0]:X2} {dataLenCal[1]:X2}"); ;

            Console.WriteLine($"CeckSum from file: {otaFileChecksum:X2}");


            return computedCS == otaFileChecksum;
        }

        bool VerifySiliconIdandRevision(byte[] data)
        {
            // Bytes 4 to 7 are read in reverse and formatted as uppercase hex, so reply bytes 11
            // 22 33 44 become "44332211"; the string comparison is ordinal, so the header must use
            // uppercase hex too.
            string siliconId = data[7].ToString("X2") + data[6].ToString("X2") + data[5].ToString("X2") + data[4].ToString("X2");
            string siliconRev = data[8].ToString("X2");
            if (otaFile.header.siliconId == siliconId && otaFile.header.siliconRevision == siliconRev)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Applies the same big-endian reads as the GetFlashSize reply to a byte list.
        /// </summary>
        private void SaveFlashInformation(List<byte> data)
        {
            flashSize.start = data[4] << 8 | data[5];
            flashSize.end = data[6] << 8 | data[7];
        }

        /// <summary>
        /// Decodes two characters per byte, so "0A1F" gives 0A 1F. An odd-length string throws at
        /// its last character, and non-hex characters throw from Convert.ToByte.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Returns the 16-bit two's complement of the byte sum, so adding it to that sum gives zero
        /// modulo 65536; any other checksum type yields 0.
        /// </summary>
        private ushort ComputeChecksum(List<byte> packet, string ChecksumType)
        {
            if (ChecksumType == BootloaderConstants.Checksum)
            {
                ushort sum = 0;
                foreach (byte b in packet)
                {
                    // The ushort compound addition wraps at 65536.
                    sum += b;
                }
                // The ~ operator promotes to int and the cast back keeps the low 16 bits, so a sum
                // of 0x39 gives 0xFFC7.
                return (ushort)(~sum + 1);
            }
            return 0;
        }
    }
}
