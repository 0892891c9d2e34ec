/*
 * Builds the encrypted .mdb and .vdb databases from tab-separated text sources, where column 0 of
 * each line tags its kind. WriteFoodDatabase and WriteVisionDatabase shape the contents, and both
 * pass them to Write, which adds the header, IV, gzip and AES framing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace FoodJournal.Database.Packer
{
    /// <summary>
    /// Writes the shipped databases from their text sources in data/: the mirror of MDBFile.Read
    /// and VDBFile.Read.
    /// </summary>
    public static class DataPacker
    {
        /// <summary>
        /// VDBFile.Read compares both copies of this text with MDBFile.header, so the two must stay
        /// equal.
        /// </summary>
        const string header = "Copyright 2018: Sample Works, Jalnovel Dratetra - e-mail help@mail.example for help";

        public static void WriteFoodDatabase(string textFile, string outFolder, string db)
        {
            var lines = ReadLines(textFile);
            // One source yields two files, the full database and a "-short" one.
            WriteFoodDatabase(lines, outFolder, "fooddb-" + db, true);
            WriteFoodDatabase(lines, outFolder, "fooddb-" + db + "-short", false);
        }

        /// <summary>
        /// The full database holds the food and full lines, the short one the food lines only.
        /// </summary>
        static void WriteFoodDatabase(List<string[]> lines, string outFolder, string name, bool full)
        {
            // && binds tighter than ||, so food lines are always kept and full lines only when
            // full is true.
            var foods = lines.Where(l => l[0] == "food" || full && l[0] == "full").ToList();
            // First throws InvalidOperationException if the source has no "keys" line.
            var data = new StringBuilder("FJDATA v3\n" + lines.First(l => l[0] == "keys")[1] + "\n");
            var index = new StringBuilder("FJINDEX v3\n");
            var record = new Dictionary<string, string>();
            foreach (var f in foods)
            {
                // Name, Brand, RatingKey, Image, SourceID, ServingSizes, Nutrition. DataPos is the
                // char index where the food's data record starts.
                record[f[1]] = string.Join("\t", f[3], f[4], data.Length);
                // record is keyed by food name, so a repeated name adds a second index line, but
                // meals find only the last one.
                index.Append(string.Join("\t", f[1], f[2], record[f[1]]) + "\n");
                // DataPos is counted in chars and includes the "FJDATA v3" line and the keys line.
                // With keys "a\tb", the data starts with 14 chars, so the first food's DataPos is
                // 14.
                data.Append(string.Join("\t", f[5], f[6], f[7]) + "\n");
            }
            // Grouping by meal name keeps each meal's lines together, with the groups in
            // first-seen order. A meal naming a food absent from this database, such as a
            // full-only food in the short file, throws KeyNotFoundException.
            var meals = "FJMEALS v3\n" + string.Concat(lines.Where(l => l[0] == "meal").GroupBy(l => l[1]).SelectMany(g => g)
                .Select(l => string.Join("\t", l[1], l[2], record[l[2]]) + "\n"));
            // Lower-cased names are split on runs of non-letters, so "Apple Pie, 2x" yields
            // "apple", "pie" and "x".
            var words = foods.SelectMany(f => Regex.Split(f[1].ToLowerInvariant(), @"\P{L}+")).Where(w => w.Length > 0).Distinct().ToList();
            // The distinct letters of all words, in ordinal char order.
            var alphabet = new string(words.SelectMany(w => w).Distinct().OrderBy(c => c).ToArray());
            Write(outFolder, name, ".mdb", w =>
            {
                w.Write(meals);
                w.Write(index.ToString());
                w.Write(data.ToString());
                w.Write(alphabet);
                w.Write(string.Join("\t", words));
            });
        }

        public static void WriteVisionDatabase(string textFile, string outFolder, string db, string visionPlatform)
        {
            var lines = ReadLines(textFile);
            var models = lines.Where(l => l[0] == "model").ToList();
            var vdata = "FJVISION v1\n" + lines.First(l => l[0] == "keys")[1] + "\n"
                + string.Concat(lines.Where(l => l[0] == "record").Select(l => string.Join("\t", l.Skip(1)) + "\n"));
            Write(outFolder, "fooddb-" + db + "-" + visionPlatform, ".vdb", w =>
            {
                // Written once, and VDBFile.Read uses it for both the label loop and the model
                // loop.
                w.Write(models.Count);
                foreach (var m in models)
                    w.Write(m[1].Replace(',', '\n'));
                foreach (var bytes in models.Select(m => Encoding.UTF8.GetBytes(m[2])))
                {
                    w.Write(bytes.Length);
                    w.Write(bytes);
                }
                w.Write(vdata);
            });
        }

        static List<string[]> ReadLines(string textFile)
        {
            // Blank lines and lines starting with '#' are skipped.
            return File.ReadAllLines(textFile).Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split('\t')).ToList();
        }

        /// <summary>
        /// Header, 16-byte IV, then AES (key from the file name) over gzip of the contents and
        /// the header again.
        /// </summary>
        static void Write(string folder, string filename, string extension, Action<BinaryWriter> contents)
        {
            Directory.CreateDirectory(folder);
            using (var file = new FileStream(Path.Combine(folder, filename + extension), FileMode.Create))
            using (var aes = Aes.Create())
            {
                // The key is derived from the file name without its extension, and readers pass
                // that same name.
                aes.Key = new Rfc2898DeriveBytes(filename, new byte[8], 298).GetBytes(32);
                // leaveOpen keeps file open after this writer is disposed, so the encrypted part
                // can follow the clear header and IV.
                using (var writer = new BinaryWriter(file, Encoding.UTF8, true))
                {
                    writer.Write(header);
                    writer.Write(aes.IV);
                }
                using (var encryptor = aes.CreateEncryptor())
                using (var cs = new CryptoStream(file, encryptor, CryptoStreamMode.Write))
                using (var gzip = new GZipStream(cs, CompressionMode.Compress))
                using (var writer = new BinaryWriter(gzip, Encoding.UTF8))
                {
                    contents(writer);
                    // The closing header goes inside the compressed, encrypted data. Disposal runs
                    // writer, gzip and crypto stream before the file closes, which writes the
                    // final cipher block.
                    writer.Write(header);
                }
            }
        }
    }
}
