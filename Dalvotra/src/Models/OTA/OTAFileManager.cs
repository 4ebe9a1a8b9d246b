/*
 * Downloads the latest update file as text and parses it into an OTAFile. The first line gives a
 * header of silicon id, revision and checksum type, and each later data line gives one DataPayload
 * and one RowIdPayload. GetOtaFile hands the downloaded text to ProcessFile, whose completion
 * callback passes the parsed file to the caller's RetrievedOTAFile delegate. Every field stays a
 * hex string; OTABootloader turns them into bytes when it builds packets.
 */
using Dalvotra.Models.ServerComms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalvotra.Models.OTA
{
    public class OTAFileManager
    {
        public struct HeaderPayload
        {
            public string siliconId;
            public string siliconRevision;
            public string checksumType;
        }

        /// <summary>
        /// One flash row: a two-char array id, a four-char row number and length, the data as
        /// two-char byte strings, and the row's two-char checksum.
        /// </summary>
        public struct DataPayload
        {
            public string arrayId;
            public string rowNumber;
            public string dataLength;
            public List<string> dataArray;
            public string checksumOta;
        }

        /// <summary>
        /// rowCount is the 1-based position of the row among the data lines.
        /// </summary>
        public struct RowIdPayload
        {
            public string rowId;
            public int rowCount;
        }

        public struct OTAFile
        {
            public HeaderPayload header;
            public List<DataPayload> dataPayloads;
            public List<RowIdPayload> rowIdPayloads;
        }

        string testOta = "https://updates.example/updates/BLE_OTA_FS_BA_01.02.23_01.09.21.cyacd";

        public delegate void RetrievedOTAFile(OTAFile? file);
        public delegate void FinishedProcessing(OTAFile file);

        public OTAFileManager() {
            
        }

        /// <summary>
        /// Declared async void, so the caller cannot await it and learns of the result only through
        /// the delegate.
        /// </summary>
        public async void GetOtaFile(RetrievedOTAFile OnRetrievedOTAFile) {

            await RestService.DownloadLatestOTAFile((file) => {
                ProcessFile(file, (formattedFile) => {
                    Console.WriteLine($"OTAFileManager: Call OnRetrievedOTAFile {formattedFile.header}");
                    OnRetrievedOTAFile(formattedFile);
                });
            });
        }

        private void ProcessFile(string file, FinishedProcessing onFinishedProcessing) {
            OTAFile processedOtaFile = new OTAFile() { 
                dataPayloads = new List<DataPayload>(),
                rowIdPayloads = new List<RowIdPayload>(),
                header = new HeaderPayload()
            };
            // Lines are split only on the platform's newline sequence, and every character that is
            // not a letter or digit is then stripped, so punctuation vanishes.
            var cyList = file.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            List<string> parsedFile = new List<string>();
            foreach (var line in cyList) {
                var filtered = new string(line.Where(c => char.IsLetterOrDigit(c)).ToArray());
                parsedFile.Add(filtered);
            }

            // The first line must hold at least 12 characters (8 for silicon id, 2 for revision, 2
            // for checksum type), or Substring throws.
            var header = parsedFile.First();

            processedOtaFile.header = new HeaderPayload() { 
                siliconId = header.Substring(0, 8),
                siliconRevision = header.Substring(8, 2),
                checksumType = header.Substring(10, 2)
            };
            int count = 0;
            int lineCount = parsedFile.Count();
            int currentProcessingCount = 0;
            foreach (var dataItem in parsedFile) {
                
                // Only lines over 20 characters count as rows, which skips blank lines and a short
                // header line.
                if (dataItem.Count() > 20) {
                    // Fixed layout after stripping: chars 0-1 are the array id, 2-5 the row
                    // number, 6-9 the data length, then the data, with the last two chars as the
                    // row checksum.
                    var dataPayload = new DataPayload() { 
                        arrayId = dataItem.Substring(0, 2),
                        dataLength = dataItem.Substring(6, 4),
                        dataArray = new List<string>(),
                        rowNumber = dataItem.Substring(2, 4),
                        checksumOta = ""
                    };
                    // This span ends at the checksum's first character, which the pairing below
                    // leaves unpaired and never adds. A 24-char line gives chars 10-22, which is
                    // six data bytes and a dropped char 22.
                    var temp = dataItem.Substring(10, dataItem.Count() - 11);
                    int state = 0;
                    string dataByte = "";
                    List<string> dataArray = new List<string>();

                    // State 0 holds the first hex digit, and state 1 completes the pair and stores
                    // it.
                    foreach (char c in temp) {
                        switch (state) {
                            case 0:
                                dataByte = c.ToString();
                                state = 1;
                                break;
                            case 1:
                                dataByte += c.ToString();
                                dataArray.Add(dataByte);
                                state = 0;
                                break;
                            default:
                                break;
                        }
                    }
                    count++;

                    dataPayload.dataArray = dataArray;
                    dataPayload.checksumOta = dataItem.Substring(dataItem.Count() - 2, 2);
                    var rowIdPayload = new RowIdPayload() {
                        rowCount = count,
                        rowId = dataItem.Substring(0, 2)
                    };

                    processedOtaFile.dataPayloads.Add(dataPayload);
                    processedOtaFile.rowIdPayloads.Add(rowIdPayload);
                }

                currentProcessingCount++;
                // The callback fires once, synchronously, after the last line is processed; a null
                // callback is skipped.
                if (currentProcessingCount == lineCount) {
                    Console.WriteLine($"Finished Processing file");
                    if (onFinishedProcessing != null) {
                        onFinishedProcessing(processedOtaFile);
                    }
                }


            }




     
        }
    }
}
