// Stand-in for bi.exe, written for bigui from the way bigui calls it; it is not the real tool.
// It hides a file in the pixels of a PNG image (optionally XORed with a key from a key file and a
// password), writes that image to the temp folder for display, takes the file out again, and never
// accepts a licence key.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace bi
{
    static class Program
    {
        static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        // -m names, with the PNG colour type and the bytes a pixel of each
        static readonly string[] ModeNames = { "L", "RGB", "RGBA" };
        static readonly byte[] ColourTypes = { 0, 2, 6 };
        static readonly int[] Channels = { 1, 3, 4 };

        // Header in front of the hidden bytes: key flag (1), length (4), key check (4)
        const int HeaderSize = 9;

        static int Main(string[] args)
        {
            try
            {
                return Run(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        static int Run(string[] args)
        {
            int width = 0;
            int mode = 0;
            string keyFile = null;
            string password = null;
            bool extract = false;
            bool yes = false;
            bool progress = false;
            var files = new List<string>();

            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-w":
                        if (!int.TryParse(Value(args, ref i), out width))
                        {
                            throw new Exception("幅は数値で指定してください: " + args[i]);
                        }
                        break;
                    case "-m":
                        mode = Array.IndexOf(ModeNames, Value(args, ref i));
                        if (mode < 0)
                        {
                            throw new Exception("色モードは L, RGB, RGBA のいずれかです: " + args[i]);
                        }
                        break;
                    case "-k":
                        keyFile = Value(args, ref i);
                        break;
                    case "-p":
                        password = Value(args, ref i);
                        break;
                    case "-x":
                        extract = true;
                        break;
                    case "-y":
                        yes = true;
                        break;
                    case "-P":
                        progress = true;
                        break;
                    case "-L":
                        Value(args, ref i);
                        throw new Exception("ライセンスキーが正しくありません。");
                    default:
                        if (args[i].StartsWith("-"))
                        {
                            throw new Exception("不明なオプションです: " + args[i]);
                        }
                        files.Add(args[i]);
                        break;
                }
            }

            if (files.Count == 0)
            {
                throw new Exception("入力ファイルを指定してください。");
            }
            if (files.Count > 2)
            {
                throw new Exception("余分な引数があります: " + files[2]);
            }
            string input = files[0];
            string output = files.Count > 1 ? files[1] : null;
            if (!File.Exists(input))
            {
                throw new Exception("入力ファイルが見つかりません: " + input);
            }
            byte[] seed = keyFile != null || password != null ? Seed(keyFile, password) : null;

            string step = extract ? "抽出中" : "作成中";
            Action<int> report = percent =>
            {
                if (progress)
                {
                    Console.WriteLine("{0} {1}%", step, percent);
                }
            };

            report(0);
            byte[] result = extract ? Extract(File.ReadAllBytes(input), seed) : Embed(File.ReadAllBytes(input), seed, mode, width);
            report(50);

            if (extract && output == null)
            {
                output = Path.ChangeExtension(input, null);
            }
            if (output == null)
            {
                // 表示: the image goes to the temp folder and its name is printed
                output = Path.Combine(Path.GetTempPath(), Path.GetFileName(input) + "." + ModeNames[mode] + ".png");
                File.WriteAllBytes(output, result);
                report(100);
                Console.WriteLine("画像を作成しました: " + output);
                return 0;
            }

            if (File.Exists(output) && !yes)
            {
                Console.WriteLine(output + " は既にあります。上書きしますか？");
                if (Console.ReadLine() != "y")
                {
                    Console.WriteLine("ファイルは書き込まれませんでした。");
                    return 1;
                }
            }
            File.WriteAllBytes(output, result);
            report(100);
            return 0;
        }

        static string Value(string[] args, ref int i)
        {
            if (i + 1 >= args.Length)
            {
                throw new Exception("値がありません: " + args[i]);
            }
            return args[++i];
        }

        /// <summary>
        /// Key seed: SHA-256 over the key file's hash and the password
        /// </summary>
        static byte[] Seed(string keyFile, string password)
        {
            if (keyFile != null && !File.Exists(keyFile))
            {
                throw new Exception("キーファイルが見つかりません: " + keyFile);
            }
            using (var sha = SHA256.Create())
            {
                byte[] fileHash = sha.ComputeHash(keyFile != null ? File.ReadAllBytes(keyFile) : new byte[0]);
                return sha.ComputeHash(fileHash.Concat(Encoding.UTF8.GetBytes(password ?? "")).ToArray());
            }
        }

        static byte[] Check(byte[] seed)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(seed).Take(4).ToArray();
            }
        }

        /// <summary>
        /// XORs the bytes with the key stream SHA-256(seed, block number)
        /// </summary>
        static void Crypt(byte[] data, byte[] seed)
        {
            using (var sha = SHA256.Create())
            {
                byte[] block = null;
                byte[] blockInput = new byte[seed.Length + 4];
                Buffer.BlockCopy(seed, 0, blockInput, 0, seed.Length);
                for (int i = 0; i < data.Length; i++)
                {
                    if (i % 32 == 0)
                    {
                        WriteInt(blockInput, seed.Length, i / 32);
                        block = sha.ComputeHash(blockInput);
                    }
                    data[i] ^= block[i % 32];
                }
            }
        }

        static byte[] Embed(byte[] data, byte[] seed, int mode, int width)
        {
            byte[] payload = new byte[HeaderSize + data.Length];
            WriteInt(payload, 1, data.Length);
            if (seed != null)
            {
                payload[0] = 1;
                Buffer.BlockCopy(Check(seed), 0, payload, 5, 4);
                Crypt(data, seed);
            }
            Buffer.BlockCopy(data, 0, payload, HeaderSize, data.Length);

            int channels = Channels[mode];
            int pixels = (payload.Length + channels - 1) / channels;
            if (width <= 0)
            {
                width = (int)Math.Sqrt(pixels);
                while (width * width < pixels)
                {
                    width++;
                }
            }
            int height = (pixels + width - 1) / width;
            int stride = width * channels;

            // Unfiltered rows: a 0 filter byte, then the row's bytes; the last row is padded with 0
            byte[] raw = new byte[height * (stride + 1)];
            for (int y = 0; y * stride < payload.Length; y++)
            {
                Buffer.BlockCopy(payload, y * stride, raw, y * (stride + 1) + 1, Math.Min(stride, payload.Length - y * stride));
            }

            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            byte[] ihdr = new byte[13];
            WriteInt(ihdr, 0, width);
            WriteInt(ihdr, 4, height);
            ihdr[8] = 8;
            ihdr[9] = ColourTypes[mode];
            WriteChunk(png, "IHDR", ihdr);

            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            using (var deflate = new DeflateStream(zlib, CompressionMode.Compress, true))
            {
                deflate.Write(raw, 0, raw.Length);
            }
            uint a = 1, b = 0;
            foreach (byte x in raw)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            byte[] adler = new byte[4];
            WriteInt(adler, 0, (int)(b << 16 | a));
            zlib.Write(adler, 0, 4);
            WriteChunk(png, "IDAT", zlib.ToArray());

            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] Extract(byte[] png, byte[] seed)
        {
            var notEmbedded = new Exception("埋め込みのある PNG 画像ではありません。");
            if (png.Length < Signature.Length || !png.Take(Signature.Length).SequenceEqual(Signature))
            {
                throw notEmbedded;
            }

            int ihdr = -1;
            var idat = new MemoryStream();
            for (int pos = Signature.Length; ; )
            {
                if (pos + 12 > png.Length)
                {
                    throw notEmbedded;
                }
                int length = ReadInt(png, pos);
                if (length < 0 || (long)pos + 12 + length > png.Length || (uint)ReadInt(png, pos + 8 + length) != Crc(png, pos + 4, length + 4))
                {
                    throw notEmbedded;
                }
                string type = Encoding.ASCII.GetString(png, pos + 4, 4);
                if (type == "IHDR" && length == 13)
                {
                    ihdr = pos + 8;
                }
                if (type == "IDAT")
                {
                    idat.Write(png, pos + 8, length);
                }
                pos += 12 + length;
                if (type == "IEND")
                {
                    break;
                }
            }

            int mode = ihdr < 0 ? -1 : Array.IndexOf(ColourTypes, png[ihdr + 9]);
            byte[] zlib = idat.ToArray();
            if (mode < 0 || png[ihdr + 8] != 8 || png[ihdr + 10] != 0 || png[ihdr + 11] != 0 || png[ihdr + 12] != 0
                || zlib.Length < 6 || (zlib[0] & 0x0F) != 8 || (zlib[0] * 256 + zlib[1]) % 31 != 0)
            {
                throw notEmbedded;
            }
            int width = ReadInt(png, ihdr);
            int height = ReadInt(png, ihdr + 4);
            int stride = width * Channels[mode];

            var raw = new MemoryStream();
            try
            {
                using (var deflate = new DeflateStream(new MemoryStream(zlib, 2, zlib.Length - 2), CompressionMode.Decompress))
                {
                    deflate.CopyTo(raw);
                }
            }
            catch (InvalidDataException)
            {
                throw notEmbedded;
            }
            byte[] rows = raw.ToArray();
            if (width <= 0 || height <= 0 || rows.Length != (long)height * (stride + 1))
            {
                throw notEmbedded;
            }

            byte[] payload = new byte[height * stride];
            for (int y = 0; y < height; y++)
            {
                if (rows[y * (stride + 1)] != 0)
                {
                    throw notEmbedded;
                }
                Buffer.BlockCopy(rows, y * (stride + 1) + 1, payload, y * stride, stride);
            }

            int size = payload.Length < HeaderSize ? -1 : ReadInt(payload, 1);
            if (size < 0 || size > payload.Length - HeaderSize || payload[0] > 1)
            {
                throw notEmbedded;
            }
            if ((payload[0] == 1) != (seed != null) || (seed != null && !Check(seed).SequenceEqual(payload.Skip(5).Take(4))))
            {
                throw new Exception("キーファイルまたはパスワードが違います。");
            }

            byte[] data = new byte[size];
            Buffer.BlockCopy(payload, HeaderSize, data, 0, size);
            if (seed != null)
            {
                Crypt(data, seed);
            }
            return data;
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            byte[] chunk = new byte[12 + data.Length];
            WriteInt(chunk, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Buffer.BlockCopy(data, 0, chunk, 8, data.Length);
            WriteInt(chunk, 8 + data.Length, (int)Crc(chunk, 4, 4 + data.Length));
            png.Write(chunk, 0, chunk.Length);
        }

        static uint Crc(byte[] bytes, int offset, int count)
        {
            uint c = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                c ^= bytes[i];
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
            }
            return ~c;
        }

        static void WriteInt(byte[] bytes, int offset, int value)
        {
            bytes[offset] = (byte)(value >> 24);
            bytes[offset + 1] = (byte)(value >> 16);
            bytes[offset + 2] = (byte)(value >> 8);
            bytes[offset + 3] = (byte)value;
        }

        static int ReadInt(byte[] bytes, int offset)
        {
            return bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];
        }
    }
}
