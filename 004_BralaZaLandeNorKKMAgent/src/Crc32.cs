/*
 * Computes the standard CRC-32 of a file's bytes with the reflected polynomial 0xEDB88320 and
 * returns it as eight uppercase hex digits. The lookup table is built once when the class is first
 * used.
 */
using System;
using System.IO;

namespace BralaZa.LandeNor.KKMAgent {
    public static class Crc32 {
        /// <summary>
        /// Entry i is the CRC remainder of the single byte i after eight shift steps.
        /// </summary>
        static UInt32[] Table = CreateTable();
        static UInt32[] CreateTable() {
            UInt32[] poly = new UInt32[256];
            for (UInt32 i = 0; i < poly.Length; ++i) {
                var c = i;
                for (int j = 0; j < 8; ++j) {
                    if ((c & 1) == 1) {
                        c = 0xEDB88320 ^ (c >> 1);
                    }
                    else {
                        c >>= 1;
                    }
                }
                poly[i] = c;
            }
            return poly;
        }

        public static string GetFileChecksum(string fileName) {
            UInt32 sum = 0xffffffff;
            using (FileStream fs = File.OpenRead(fileName)) {
                int b;
                while ((b = fs.ReadByte()) != -1) {
                    // The low byte of the running sum XOR the input byte selects the table entry.
                    sum = (sum >> 8) ^ Table[(byte)sum ^ b];
                }
            }
            // The sum starts at all ones and is inverted at the end, so an empty file gives
            // "00000000".
            sum ^= 0xffffffff;
            return sum.ToString("X8");
        }
    }
}
