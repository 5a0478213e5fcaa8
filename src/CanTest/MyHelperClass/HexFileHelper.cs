using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CanTest.MyHelperClass
{
    /// <summary>
    /// Reads Intel HEX files: record by record for the serial update, or as one binary image with
    /// its start address for the CAN updates.
    /// </summary>
    public class HexFileHelper
    {
        /// <summary>
        /// Lowest absolute address of the data, set by ConvertHexToBin.
        /// </summary>
        public int StartAddress { get; set; }
        /// <summary>
        /// The image from StartAddress to the end of the highest data record; gaps are 0xFF.
        /// </summary>
        public byte[] BinData { get; set; }

        /// <summary>
        /// Each record as its bytes: length, address (high, low), type, data, checksum. Returns null
        /// when the file cannot be read or a record is malformed or fails its checksum.
        /// </summary>
        public List<byte[]> ConvertHexFileToLines(string path)
        {
            List<byte[]> records = new List<byte[]>();
            try
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }
                    byte[] record = ParseRecord(line.Trim());
                    if (record == null)
                    {
                        return null;
                    }
                    records.Add(record);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return records;
        }

        /// <summary>
        /// Builds BinData and StartAddress from the data records up to the end-of-file record,
        /// following the extended segment (02) and extended linear (04) address records. Returns
        /// false for a missing file, a malformed record, a bad checksum or a file without data.
        /// flag is not read; its one caller passes false.
        /// </summary>
        public bool ConvertHexToBin(string path, bool flag)
        {
            List<byte[]> records = ConvertHexFileToLines(path);
            if (records == null)
            {
                return false;
            }
            List<KeyValuePair<long, byte[]>> blocks = new List<KeyValuePair<long, byte[]>>();
            long baseAddress = 0;
            long low = long.MaxValue;
            long high = long.MinValue;
            foreach (byte[] record in records)
            {
                int length = record[0];
                byte type = record[3];
                if (type == 0x01)
                {
                    break;
                }
                if ((type == 0x02 || type == 0x04) && length != 2)
                {
                    return false;
                }
                if (type == 0x00)
                {
                    long address = baseAddress + ((record[1] << 8) | record[2]);
                    byte[] data = new byte[length];
                    Array.Copy(record, 4, data, 0, length);
                    blocks.Add(new KeyValuePair<long, byte[]>(address, data));
                    low = Math.Min(low, address);
                    high = Math.Max(high, address + length);
                }
                else if (type == 0x02)
                {
                    baseAddress = (long)((record[4] << 8) | record[5]) << 4;
                }
                else if (type == 0x04)
                {
                    baseAddress = (long)((record[4] << 8) | record[5]) << 16;
                }
            }
            if (blocks.Count == 0)
            {
                return false;
            }
            byte[] image = new byte[high - low];
            for (int i = 0; i < image.Length; i++)
            {
                image[i] = 0xFF;
            }
            foreach (KeyValuePair<long, byte[]> block in blocks)
            {
                Array.Copy(block.Value, 0, image, block.Key - low, block.Value.Length);
            }
            StartAddress = (int)low;
            BinData = image;
            return true;
        }

        /// <summary>
        /// ":LLAAAATT[DD...]CC" as bytes, or null when it is not such a record or its bytes do not
        /// sum to zero.
        /// </summary>
        private static byte[] ParseRecord(string line)
        {
            if (line.Length < 11 || line[0] != ':' || (line.Length - 1) % 2 != 0)
            {
                return null;
            }
            byte[] record = new byte[(line.Length - 1) / 2];
            byte sum = 0;
            for (int i = 0; i < record.Length; i++)
            {
                if (!byte.TryParse(line.Substring(1 + i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out record[i]))
                {
                    return null;
                }
                sum += record[i];
            }
            if (record.Length != record[0] + 5 || sum != 0)
            {
                return null;
            }
            return record;
        }
    }
}
