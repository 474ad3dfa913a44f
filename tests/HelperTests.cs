/*
 * Pins down the string helpers: splitting a Windows-style path at its last backslash, breaking a
 * command line into arguments with quoted spans kept whole, a predicate-driven Split that keeps
 * empty pieces, and quote trimming.
 */
using System.Linq;
using Xunit;

namespace tablestarter.Tests
{
    public class PathHelperTests
    {
        [Fact]
        public void DirAndFileNameSplitAtTheLastBackslash()
        {
            // The directory part carries no trailing backslash.
            Assert.Equal(@"C:\dir", Functions.GetDirInPath(@"C:\dir\file.exe"));
            Assert.Equal("file.exe", Functions.GetFileNameInPath(@"C:\dir\file.exe"));
        }

        [Fact]
        public void NoBackslashPastIndexZeroGivesTheWholeInput()
        {
            Assert.Equal(@"\file.exe", Functions.GetDirInPath(@"\file.exe"));
            Assert.Equal("file.exe", Functions.GetFileNameInPath("file.exe"));
        }
    }

    public class CommandLineTests
    {
        [Fact]
        public void SplitCommandLineKeepsQuotedSpansAndDropsEmptyPieces()
        {
            // The double and trailing spaces yield no empty arguments, and the quotes around the
            // path are removed.
            Assert.Equal(new[] { @"C:\a b\x.exe", "-n", "1" },
                tablestarter.SplitCommandLine("\"C:\\a b\\x.exe\"  -n 1 ").ToArray());
        }

        [Fact]
        public void SplitArgumentsTakesBothQuoteStyles()
        {
            // A quote of the other style inside a quoted span stays as a literal character.
            Assert.Equal(new[] { "a", "b c", "d 'e'", "f\"g" },
                tablestarter.SplitArguments("a  'b c' \"d 'e'\" 'f\"g'"));
        }

        [Fact]
        public void SplitKeepsEmptyPieces()
        {
            Assert.Equal(new[] { "a", "", "b" }, "a  b".Split(c => c == ' ').ToArray());
            Assert.Equal(new[] { "" }, "".Split(c => c == ' ').ToArray());
        }

        [Fact]
        public void TrimMatchingQuotesStripsOnlyMatchingEnds()
        {
            Assert.Equal("x", "\"x\"".TrimMatchingQuotes('"'));
            Assert.Equal("\"x", "\"x".TrimMatchingQuotes('"'));
        }
    }
}
