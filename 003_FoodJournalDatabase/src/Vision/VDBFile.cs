/*
 * Reads a .vdb file written by DataPacker.WriteVisionDatabase. Before the cipher comes a clear
 * header string and a 16-byte IV. The rest is AES over gzip and holds a count, that many label
 * sets, that many length-prefixed models, the vdata text and the header again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.IO.Compression;
using FoodJournal.Database.V3;

namespace FoodJournal.Database.Vision
{
    /// <summary>
    /// The vision database file, encrypted and compressed like MDBFile: a label-set count, each
    /// label set, each model as length-prefixed bytes, then vdata.
    /// </summary>
    public class VDBFile
    {
        public List<string> labels = new List<string>();
        public List<byte[]> models = new List<byte[]>();
        public string vdata;

        public static VDBFile Read(string Folder, string Filename)
        {
            var filepath = Path.Combine(Folder, Filename + ".vdb");
            using (var filestream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
            using (var aes = Aes.Create())
            {
                // The key comes from the file name without its extension, which is the same name
                // the packer passed to Write.
                aes.Key = MDBFile.CreateKey(Filename);
                // leaveOpen keeps filestream open when this reader is disposed, so decryption can
                // continue from just after the IV.
                using (var reader = new BinaryReader(filestream, Encoding.UTF8, leaveOpen: true))
                {
                    if (reader.ReadString() != MDBFile.header)
                        throw new Exception("Invalid file format");
                    aes.IV = reader.ReadBytes(16);
                }

                using (var decryptor = aes.CreateDecryptor())
                using (var cs = new CryptoStream(filestream, decryptor, CryptoStreamMode.Read))
                using (var gzipstream = new GZipStream(cs, CompressionMode.Decompress))
                using (var reader = new BinaryReader(gzipstream))
                {
                    var ret = new VDBFile();
                    // One count governs both loops, so labels[i] and models[i] describe the same
                    // model.
                    var count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                        ret.labels.Add(reader.ReadString());
                    for (int i = 0; i < count; i++)
                        ret.models.Add(reader.ReadBytes(reader.ReadInt32()));
                    ret.vdata = reader.ReadString();

                    // The trailing header is read only after every field, so a misaligned or
                    // shortened stream fails here instead of returning bad data.
                    if (reader.ReadString() != MDBFile.header)
                        throw new Exception("Invalid file format");

                    return ret;
                }
            }
        }
    }
}
