/*
 * Checks the command strings that BIProgram's chained calls build for bi.exe by reading GetCommand
 * after each chain. The expected strings put options in call order, quote file names and text
 * values, end every part with a space, and leave out defaults and empty values. The defaults are
 * mode L, an empty width, an empty key file and an empty password.
 */
using Xunit;

namespace bigui.Tests
{
    public class BIProgramTests
    {
        // Each command line below is chained exactly as its MainWindow handler chains it.

        [Fact]
        public void EmbedCommandLine()
        {
            var program = new BIProgram();
            program.Mode(ColorMode.RGB).Width("100").KeyFile(@"C:\my keys\key.bin").Password("secret").InputFile("photo.jpg").OutputFile("photo.jpg.RGB.png");

            // Mode and width are expected unquoted and the other values quoted, so a key file path
            // with a space stays one argument; the doubled backslashes are only C# string escapes.
            Assert.Equal("-m RGB -w 100 -k \"C:\\my keys\\key.bin\" -p \"secret\" \"photo.jpg\" \"photo.jpg.RGB.png\" ", program.GetCommand());
        }

        [Fact]
        public void DisplayCommandLine()
        {
            var program = new BIProgram();
            program.Mode(ColorMode.RGBA).Width("").KeyFile("").Password("").InputFile("photo.jpg");

            // The empty width, key file and password strings are expected to add nothing, which
            // leaves only the mode and the input file.
            Assert.Equal("-m RGBA \"photo.jpg\" ", program.GetCommand());
        }

        [Fact]
        public void ExtractCommandLine()
        {
            var program = new BIProgram();
            program.Extract().KeyFile("key.bin").Password("").InputFile("photo.jpg.RGB.png");

            Assert.Equal("-x -k \"key.bin\" \"photo.jpg.RGB.png\" ", program.GetCommand());
        }

        [Fact]
        public void LicensekeyCommandLineLosesCharactersThatEndTheCommand()
        {
            var program = new BIProgram();
            program.Licensekey("AB;CD\"EF'GH/IJ");

            // Semicolons, both quote kinds and slashes are expected to be dropped from the key,
            // and only this part is expected to begin with a space.
            Assert.Equal(" -L \"ABCDEFGHIJ\" ", program.GetCommand());
        }

        [Fact]
        public void DefaultsAndEmptyValuesAddNothing()
        {
            var program = new BIProgram();
            // ColorMode.L adds no -m, and neither an empty string width nor a null int width adds
            // -w, so the whole chain yields an empty command.
            program.Mode(ColorMode.L).Width("").Width((int?)null).KeyFile("").Password("");

            Assert.Equal("", program.GetCommand());
        }

        [Fact]
        public void NumericWidthIsWritten()
        {
            Assert.Equal("-w 640 ", new BIProgram().Width((int?)640).GetCommand());
        }

        [Fact]
        public void PasswordLosesQuotes()
        {
            // Both quote kinds are expected to be stripped from the password, so a"b'c is written
            // as abc.
            Assert.Equal("-p \"abc\" ", new BIProgram().Password("a\"b'c").GetCommand());
        }

        [Fact]
        public void FlagsAreAppendedAndClearEmptiesTheCommand()
        {
            var program = new BIProgram();
            // Progress(false) is expected to add nothing and Progress(true) to add -P after -y, in
            // call order.
            program.Yes().Progress(false).Progress(true);
            Assert.Equal("-y -P ", program.GetCommand());

            // Clear is expected to return something GetCommand can be called on, with the command
            // emptied.
            Assert.Equal("", program.Clear().GetCommand());
        }
    }
}
