/*
 * Checks the SpellTime engine without dialogs: loading and switching dictionaries, how StParseLine
 * splits a line under the parse flags, what SpellWord accepts and suggests, and SpellDict lookups.
 * Calls that may show a message box, such as loading a missing dictionary, run through Windows.Run
 * so the message is read and recorded. Suggestions are read through StGetAlternateWordCount and
 * StGetAlternateWord after a SpellWord or SpellDict call, so each check sees the list the latest
 * call left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalvoTia.ST;
using Xunit;

namespace CalvoTia.Tests
{
    public class EngineTests
    {
        private static readonly string Dict35 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dict35.d");

        [Fact]
        public void LoadsNamedDictionaryWithItsFlags()
        {
            // With STFLAG_ALL_CAPS_TO_LOWER the suggestion for TEH comes back as tea, while
            // without it the same word gets TEA.
            SpellTime st = new SpellTime(Dict35, SpellTime.STFLAG_ALL_CAPS_TO_LOWER);
            int result;
            Assert.False(st.SpellWord("TEH", 0, out result));
            Assert.Equal("tea", st.StGetAlternateWord(0));
        }

        [Fact]
        public void MissingDictionaryLeavesItUnloaded()
        {
            SpellTime st = null;
            // A missing file is reported in a message box, not thrown; afterwards SpellDict
            // returns -1 and SpellWord sets ST_ERROR.
            Windows w = Windows.Run(() => st = new SpellTime("nowhere/dict99.d", 0));
            Assert.Equal(new[] { "Dictionary file not accessible: nowhere/dict99.d" }, w.Messages);
            Assert.Equal(-1, st.SpellDict("hello", 5, 0));
            int result;
            Assert.False(st.SpellWord("hello", 0, out result));
            Assert.Equal(SpellTime.ST_ERROR, result);
        }

        [Fact]
        public void SwitchesDictionary()
        {
            SpellTime st = new SpellTime();
            bool switched = true;
            // A failed switch leaves no usable dictionary rather than the previous one: SpellDict
            // returns -1 until a successful switch.
            Windows w = Windows.Run(() => switched = st.StSwitchDict("dict99.d"));
            Assert.False(switched);
            Assert.Equal(new[] { "Dictionary file not accessible: dict99.d" }, w.Messages);
            Assert.Equal(-1, st.SpellDict("hello", 5, 0));
            Assert.True(st.StSwitchDict(Dict35));
            Assert.Equal(SpellTime.STD_FOUND, st.SpellDict("hello", 5, 0));
        }

        /// <summary>
        /// StParseLine advances curIndex on each call and sets word and wordIndex to the next word;
        /// the loop ends once it returns 0 or less.
        /// </summary>
        private static List<string> Parse(SpellTime st, string line, List<int> starts)
        {
            List<string> words = new List<string>();
            string word = "";
            int wordIndex = 0, curIndex = 0;
            while (st.StParseLine(line, ref word, ref wordIndex, ref curIndex, line.Length) > 0)
            {
                words.Add(word);
                starts.Add(wordIndex);
            }
            return words;
        }

        [Fact]
        public void ParseLineGivesEachWordAndItsStart()
        {
            List<int> starts = new List<int>();
            // The number 42 yields no word, so there follows Hi and starts at index 6.
            Assert.Equal(new[] { "Hi", "there" }, Parse(new SpellTime(), "Hi 42 there", starts));
            Assert.Equal(new[] { 0, 6 }, starts);
        }

        /// <summary>
        /// URLs of any scheme case are dropped, as is an e-mail address followed by more text,
        /// while an address alone on the line is split at @ and the dots. Digits end a word unless
        /// STFLAG_NO_NUM_IN_WORD drops the whole token; an inner apostrophe stays unless
        /// STFLAG_APOSTROPHE_JOINER, and a leading one is dropped unless STFLAG_USE_APOSTROPHE.
        /// </summary>
        [Theory]
        [InlineData(0, "see http://Example.com/a.b now HTTP://x.y", "see now")]
        [InlineData(0, "get ftp://files.example.org/x", "get")]
        [InlineData(0, "mail bob@example.com ok", "mail ok")]
        [InlineData(0, "ann@mail.example.com", "ann mail example com")]
        [InlineData(0, "abc123 don't 'tis", "abc don't tis")]
        [InlineData(SpellTime.STFLAG_NO_NUM_IN_WORD, "abc123 def", "def")]
        [InlineData(SpellTime.STFLAG_APOSTROPHE_JOINER, "don't", "don t")]
        [InlineData(SpellTime.STFLAG_USE_APOSTROPHE, "'tis", "'tis")]
        public void ParseLineSkipsWhatCannotBeSpelled(int flags, string line, string words)
        {
            SpellTime st = new SpellTime(Dict35, flags);
            Assert.Equal(words, string.Join(" ", Parse(st, line, new List<int>())));
        }

        [Fact]
        public void ParseLineCutsLongRunsAtMaxWordLength()
        {
            // A run of 45 letters yields its first 40 as one word, then the remaining 5.
            string run = new string('a', 45);
            List<string> words = Parse(new SpellTime(), run, new List<int>());
            Assert.Equal(new[] { run.Substring(0, 40), run.Substring(0, 5) }, words);
        }

        [Fact]
        public void SpellWordAcceptsShortAndUserWords()
        {
            SpellTime st = new SpellTime();
            int result;
            // One-letter words pass; zz, a word with é and one joined by & fail.
            Assert.True(st.SpellWord("x", 0, out result));
            Assert.True(st.SpellWord("am", 0, out result));
            Assert.False(st.SpellWord("zz", 0, out result));
            Assert.False(st.SpellWord("café", 0, out result));
            Assert.False(st.SpellWord("rock&roll", 0, out result));
            Assert.False(st.SpellWord("zzyzx", 0, out result));
            st.ToUserDict("zzyzx");
            Assert.True(st.SpellWord("zzyzx", 0, out result));
        }

        [Fact]
        public void SpellWordOffersSuggestionsInTheWordsCase()
        {
            SpellTime st = new SpellTime();
            int result;
            Assert.False(st.SpellWord("Thsi", 0, out result));
            // Result 0: a misspelling with no other bit set.
            Assert.Equal(0, result);
            // Suggestions follow the word's case: a leading capital for Thsi, all capitals for
            // TEH.
            Assert.Equal("This", st.StGetAlternateWord(0));
            Assert.False(st.SpellWord("TEH", 0, out result));
            Assert.Equal("TEA", st.StGetAlternateWord(0));
            int count = st.StGetAlternateWordCount();
            Assert.Equal(SpellTime.ST_MAX_SUG_WORDS, count);
            // An index equal to the count gives an empty string.
            Assert.Equal("", st.StGetAlternateWord(count));
        }

        [Fact]
        public void SuggestionsKeepThePossessive()
        {
            SpellTime st = new SpellTime();
            int result;
            Assert.False(st.SpellWord("Jonh's", 0, out result));
            // The 's is kept on the suggestion.
            Assert.Equal("John's", st.StGetAlternateWord(0));
        }

        [Fact]
        public void PossessiveIsStrippedUnlessApostrophesAreKept()
        {
            SpellTime st = new SpellTime();
            int result;
            // By default a trailing 's or ' is removed before lookup; once STFLAG_USE_APOSTROPHE
            // is set (StSetFlags returns that value here) hello's fails, and clearing the flag
            // makes it pass again.
            Assert.True(st.SpellWord("hello's", 0, out result));
            Assert.True(st.SpellWord("girls'", 0, out result));
            Assert.Equal(SpellTime.STFLAG_USE_APOSTROPHE, st.StSetFlags(true, SpellTime.STFLAG_USE_APOSTROPHE));
            Assert.False(st.SpellWord("hello's", 0, out result));
            st.StSetFlags(false, SpellTime.STFLAG_USE_APOSTROPHE);
            Assert.True(st.SpellWord("hello's", 0, out result));
        }

        [Fact]
        public void SpellWordRefusesTooLongWords()
        {
            int result;
            // 41 letters, one above the 40 seen in parsing, gives ST_TOO_LONG.
            Assert.False(new SpellTime().SpellWord(new string('a', 41), 0, out result));
            Assert.Equal(SpellTime.ST_TOO_LONG, result);
        }

        [Fact]
        public void SpellDictSearchesBothHalvesAndFindsAlternates()
        {
            SpellTime st = new SpellTime();
            Assert.Equal(SpellTime.STD_FOUND, st.SpellDict("hello", 5, 0));
            Assert.Equal(SpellTime.STD_FOUND, st.SpellDict("world", 5, 0));
            // Without ST_GET_ALTERNATES a miss leaves the suggestion count at 0; with it, the list
            // includes hello.
            Assert.Equal(SpellTime.STD_NOT_FOUND, st.SpellDict("helo", 4, 0));
            Assert.Equal(0, st.StGetAlternateWordCount());
            Assert.Equal(SpellTime.STD_NOT_FOUND, st.SpellDict("helo", 4, SpellTime.ST_GET_ALTERNATES));
            Assert.Contains("hello", Windows.Suggestions(st));
        }

        [Fact]
        public void StrLwrLowersTheDictionaryLetters()
        {
            // Only the letters change; the apostrophe and space stay.
            Assert.Equal("hello world's", new SpellTime().StStrLwr("HeLLo WORLD'S"));
        }

        [Fact]
        public void AddedVowelWidensTheSearchFromTheNextInit()
        {
            // Only words that begin with a vowel reach the rows of an added vowel; no other test
            // checks the suggestions of such a word.
            SpellTime st = new SpellTime();
            int result;
            st.SpellWord("auick", 0, out result);
            Assert.DoesNotContain("quick", Windows.Suggestions(st));
            // StAddVowel returns true, yet this instance's suggestions for auick still lack quick;
            // only the instance built afterwards puts quick first.
            Assert.True(st.StAddVowel('q'));
            st.SpellWord("auick", 0, out result);
            Assert.DoesNotContain("quick", Windows.Suggestions(st));
            st = new SpellTime();
            st.SpellWord("auick", 0, out result);
            Assert.Equal("quick", st.StGetAlternateWord(0));
        }
    }
}
