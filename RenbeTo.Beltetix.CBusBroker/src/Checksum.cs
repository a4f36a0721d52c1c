/*
 * Hashes a file's contents with HMAC-MD5 and returns the digest as lowercase hex; the one-argument
 * overload supplies the class's own key.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace RenbeTo.Beltetix.CBus.Broker
{
    public sealed class Checksum
    {
        public static string Calculate(string fileNameWithPath)
        {
            return Checksum.Calculate(fileNameWithPath, key1);
        }

        public static string Calculate(string fileNameWithPath, byte[] key)
        {
            string calculatedChecksum = "";

            HMACMD5 checksumObj = new HMACMD5(key);

            // ReadWrite sharing lets the file be hashed while another process still has it open
            // for writing.
            FileStream objStrm = new System.IO.FileStream(fileNameWithPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            byte[] calcChecksumBytes = checksumObj.ComputeHash(objStrm);
            objStrm.Close();

            foreach (byte CC in calcChecksumBytes)
            {
                // x2 gives two lowercase hex digits per byte, so the 16-byte digest becomes 32
                // characters.
                calculatedChecksum += String.Format("{0:x2}", CC);
            }

            return calculatedChecksum;
        }

        // key placeholder
        private static byte[] key1 = {0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
    }
}
