/*
 * Reads the food database file: a plain header string and a 16-byte IV, then an AES-encrypted,
 * gzip-compressed stream of five length-prefixed strings followed by a second copy of the header.
 * The AES key is derived from the file name with PBKDF2, so a file decodes only under the name it
 * was written with.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.IO.Compression;

namespace FoodJournal.Database.V3
{
    public class MDBFile
    {
        internal static string header = "Copyright 2018: Sample Works, Jalnovel Dratetra - e-mail help@mail.example for help";

        /// <summary>
        /// With a fixed salt and iteration count, the same password always gives the same key; the
        /// default of 32 bytes gives an AES-256 key.
        /// </summary>
        internal static byte[] CreateKey(string password, int keyBytes = 32)
        {
            const int Iterations = 298;
            var keyGenerator = new Rfc2898DeriveBytes(
                password,
                salt: new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 },
                iterations: Iterations);
            return keyGenerator.GetBytes(keyBytes);
        }

        public class FileContents
        {
            public string meals;
            public string index;
            public string data;
            public string alphabet;
            public string dictionary;
        }

        public static FileContents Read(string Folder, string Filename)
        {
            var filepath = Path.Combine(Folder, Filename + ".mdb");
            using (var filestream = new FileStream(filepath, FileMode.Open))
            using (var aes = Aes.Create())
            {
                aes.Key = CreateKey(Filename);
                // leaveOpen keeps the file stream open after this reader is disposed, so
                // decryption continues from the position just after the IV.
                using (var reader = new BinaryReader(filestream, Encoding.UTF8, leaveOpen: true))
                {
                    var head = reader.ReadString();
                    if (head != header)
                        throw new Exception("Invalid file format");
                    aes.IV = reader.ReadBytes(16);
                }

                using (var decryptor = aes.CreateDecryptor())
                using (var cs = new CryptoStream(filestream, decryptor, CryptoStreamMode.Read))
                using (var gzipstream = new GZipStream(cs, CompressionMode.Decompress))
                using (var reader = new BinaryReader(gzipstream))
                {
                    var ret = new FileContents();
                    ret.meals = reader.ReadString();
                    ret.index = reader.ReadString();
                    ret.data = reader.ReadString();
                    ret.alphabet = reader.ReadString();
                    ret.dictionary = reader.ReadString();

                    // A header copy must follow the five sections; otherwise the file is rejected
                    // even though the sections decoded.
                    if (reader.ReadString() != header)
                        throw new Exception("Invalid file format");

                    return ret;
                }
            }
        }
    }
}
