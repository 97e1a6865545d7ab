/*
 * Checks startup: building the demo form shows no message and loads a dictionary that knows hello,
 * read from its private SpellTime field by reflection, and a default SpellTime accepts hello and
 * don't and suggests spelling for speling.
 */
using System.Reflection;
using CalvoTia.demo;
using CalvoTia.ST;
using Xunit;

namespace CalvoTia.Tests
{
    public class StartTests
    {
        [Fact]
        public void DemoStartsWithItsDictionary()
        {
            frmDemo form = null;
            // Constructing inside Run means any message box at startup would be caught and
            // recorded.
            Windows w = Windows.Run(() => form = new frmDemo());
            using (form)
            {
                Assert.Empty(w.Messages);
                Assert.Equal("SpellTime Demo", form.Text);
                SpellTime st = (SpellTime)typeof(frmDemo).GetField("SpellTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.Equal(SpellTime.STD_FOUND, st.SpellDict("hello", 5, 0));
            }
        }

        [Fact]
        public void DefaultSpellTimeChecksWords()
        {
            SpellTime st = new SpellTime();
            int result;
            Assert.True(st.SpellWord("hello", 0, out result));
            Assert.True(st.SpellWord("don't", 0, out result));
            Assert.False(st.SpellWord("speling", 0, out result));
            Assert.Contains("spelling", Windows.Suggestions(st));
        }
    }
}
