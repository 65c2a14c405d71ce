/*
 * Each test gets its own random temp folder holding a 5000-byte input file and a key file whose
 * name contains a space. The constructor creates these files, and xUnit calls Dispose to delete
 * the folder after the test. The Embed helper names the output as the input path plus "." + mode +
 * ".png", chains BIProgram the way the embed button does, and returns the exit code from Execute.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace bigui.Tests
{
    /// <summary>
    /// Runs the window's jobs through bi.exe on PATH (stubs/bi here), each in a fresh folder. Every
    /// line bi.exe prints would go to a MessageBox, so only runs that print nothing are used.
    /// </summary>
    public class JobTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string infile;
        private readonly string keyfilename;

        public JobTests()
        {
            Directory.CreateDirectory(folder);
            infile = Path.Combine(folder, "photo.jpg");
            keyfilename = Path.Combine(folder, "key file.bin");
            // The value i * 7 wraps when cast to byte: i = 40 gives 280, which becomes 24, so the
            // 5000 bytes vary rather than repeat one value.
            File.WriteAllBytes(infile, Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());
            File.WriteAllText(keyfilename, "key");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // btnEmbed_Click
        private int Embed(ColorMode mode, string width)
        {
            string outfile = infile + "." + mode.ToString() + ".png";
            var program = new BIProgram();
            // An empty password adds no -p option, so the key file is the only secret passed.
            return program.Mode(mode).Width(width).KeyFile(keyfilename).Password("").InputFile(infile).OutputFile(outfile).Execute();
        }

        [Fact]
        public void EmbedWritesAPng()
        {
            Assert.Equal(0, Embed(ColorMode.RGB, "40"));

            byte[] png = File.ReadAllBytes(infile + ".RGB.png");
            // Only the first four bytes of the PNG signature are compared.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4));
        }

        [Fact]
        public void ExtractWritesTheEmbeddedFileBesideTheImage()
        {
            // An empty width adds no -w option, so bi.exe picks the width.
            Assert.Equal(0, Embed(ColorMode.RGBA, ""));

            // btnExtract_Click
            string embedded = infile + ".RGBA.png";
            var program = new BIProgram();
            int exitCode = program.Extract().KeyFile(keyfilename).Password("").InputFile(embedded).Execute();

            Assert.Equal(0, exitCode);
            // With no output file given, the test expects the output at the image path minus its
            // last extension, which is photo.jpg.RGBA, and compares it byte for byte with the
            // input.
            Assert.Equal(File.ReadAllBytes(infile), File.ReadAllBytes(Path.ChangeExtension(embedded, null)));
        }
    }
}
