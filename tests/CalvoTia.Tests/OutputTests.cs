/*
 * Checks the output helpers: StcPrintf and OurPrintf show their arguments joined by spaces in a
 * message box, LogPrintf appends time-stamped lines to a fixed log path, a refused license key
 * leads to a notice, and the demo writes its test file. Windows.Run reads and closes each message
 * box, and tests compare its Messages list.
 */
using System;
using System.IO;
using System.Text;
using CalvoTia.demo;
using CalvoTia.ST;
using Xunit;

namespace CalvoTia.Tests
{
    public class OutputTests
    {
        [Fact]
        public void PrintfShowsItsTextInAMessageBox()
        {
            bool shown = false;
            // A null argument is written as null object.
            Windows w = Windows.Run(() => shown = SpellTime.StcPrintf("debug", 42, null));
            Assert.True(shown);
            Assert.Equal(new[] { "debug 42 null object" }, w.Messages);
            SpellTime st = new SpellTime();
            shown = false;
            w = Windows.Run(() => shown = st.OurPrintf("checked", 4));
            Assert.True(shown);
            Assert.Equal(new[] { "checked 4" }, w.Messages);
        }

        [Fact]
        public void LogPrintfAppendsTimeStampedLines()
        {
            // On Linux the whole Windows path is one file name in the current folder.
            const string log = @"c:\temp\ter.log";
            File.Delete(log);
            SpellTime st = new SpellTime();
            Assert.True(st.LogPrintf("first", 1));
            Assert.True(st.LogPrintf("second"));
            // Each line holds a parseable time stamp, then ' --> ', then the arguments joined by
            // spaces.
            string[] lines = File.ReadAllLines(log);
            Assert.Equal(2, lines.Length);
            int arrow = lines[0].IndexOf(" --> ");
            DateTime.Parse(lines[0].Substring(0, arrow));
            Assert.Equal("first 1", lines[0].Substring(arrow + 5));
            Assert.EndsWith(" --> second", lines[1]);

            File.Delete(log);
            // A folder at the log's path makes the append fail, and LogPrintf returns false rather
            // than throwing.
            Directory.CreateDirectory(log);
            try
            {
                Assert.False(st.LogPrintf("lost"));
            }
            finally
            {
                Directory.Delete(log);
            }
        }

        [Fact]
        public void WrongLicenseKeyIsRefusedAndTheNoticeGoesOn()
        {
            bool accepted = true;
            Windows w = Windows.Run(() => accepted = SpellTime.StSetLicenseKey("ABCDE-FGHIJ-KLMNO"));
            Assert.False(accepted);
            Assert.Equal(new[] { "Invalid Product License Key!" }, w.Messages);

            SpellTime st = new SpellTime();
            w = Windows.Run(() =>
            {
                int result;
                // Twenty interactive checks of a known word all pass, and the license notice shows
                // only once across them.
                for (int i = 0; i < 20; i++)
                    Assert.True(st.SpellWord("hello", SpellTime.ST_INTERACTIVE, out result));
            });
            Assert.Single(w.Messages);
            Assert.StartsWith("License key not set!", w.Messages[0]);
        }

        [Fact]
        public void DemoWritesItsTestFile()
        {
            File.Delete("test.txt");
            using (frmDemo form = new frmDemo())
                Assert.True(form.WriteTestFile());
            // Read as UTF-8, the file starts with code points 7F, 80 and 81 and contains two
            // non-Latin characters, so the writer kept them.
            string text = File.ReadAllText("test.txt", Encoding.UTF8);
            Assert.StartsWith("\u007f\u0080\u0081", text);
            Assert.Contains("ྠὀ", text);
        }
    }
}
