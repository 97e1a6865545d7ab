/*
 * Drives the suggestion dialog of SpellTime through the Windows helper, which answers each modal
 * window on a timer tick with the given steps, and checks the returned result bits and the state
 * each answer leaves behind. Check wraps one interactive SpellWord call and asserts what every
 * dialog run here shares: the word is reported misspelled, every step ran, no dialog fell to the
 * helper's own Cancel, and ST_REFRESH is set. Most tests then make non-interactive SpellWord calls
 * on the same instance to show what the answer stored, such as an ignore-all or change-all entry.
 * The last tests click the demo form's Spell Check button and read its report box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalvoTia.demo;
using CalvoTia.ST;
using Xunit;

namespace CalvoTia.Tests
{
    public class DialogTests
    {
        private static int Check(SpellTime st, string word, params Action<Form>[] steps)
        {
            int result = 0;
            bool passed = true;
            // The lambda assigns passed and result inside the call, so they hold SpellWord's
            // values once Run returns; passed starts true so that a call which never ran fails the
            // next assertion.
            Windows w = Windows.Run(() => passed = st.SpellWord(word, SpellTime.ST_INTERACTIVE, out result), steps);
            Assert.False(passed);
            Assert.Equal(steps.Length, w.StepsDone);
            Assert.Equal(0, w.Unanswered);
            // Masking and comparing with ST_REFRESH checks that this one bit is set, whatever the
            // other bits are.
            Assert.Equal(SpellTime.ST_REFRESH, result & SpellTime.ST_REFRESH);
            // Clearing ST_REFRESH lets callers compare directly with ST_IGNORE and the like; for
            // example ST_IGNORE | ST_REFRESH comes back as ST_IGNORE.
            return result & ~SpellTime.ST_REFRESH;
        }

        [Fact]
        public void DialogShowsTheSuggestions()
        {
            object[] items = null;
            Check(new SpellTime(), "Thsi", f =>
            {
                // The list is read inside the step, before the Ignore press closes the dialog.
                items = ((ComboBox)f.Controls["Box"]).Items.Cast<object>().ToArray();
                Windows.Press("Ignore")(f);
            });
            Assert.Equal("This", items[0]);
            // The first suggestion for Thsi is This, and the list holds ST_MAX_SUG_WORDS entries.
            Assert.Equal(SpellTime.ST_MAX_SUG_WORDS, items.Length);
        }

        [Fact]
        public void IgnoreAndIgnoreAll()
        {
            SpellTime st = new SpellTime();
            int result;
            // A plain Ignore answers only this call: the next non-interactive check of tset still
            // fails.
            Assert.Equal(SpellTime.ST_IGNORE, Check(st, "tset", Windows.Press("Ignore")));
            Assert.False(st.SpellWord("tset", 0, out result));
            Assert.Equal(SpellTime.ST_IGNORE | SpellTime.ST_ALL, Check(st, "tset", Windows.Press("IgnoreAll")));
            // After Ignore All the word passes even with a capital first letter.
            Assert.True(st.SpellWord("Tset", 0, out result));
        }

        [Fact]
        public void ChangeWithSuggestionOrTypedText()
        {
            SpellTime st = new SpellTime();
            // Enter picks This from the list, which gives ST_REPLACE; Tiss is not in the list, so
            // it is typed and the result is ST_INPUT instead.
            Assert.Equal(SpellTime.ST_REPLACE, Check(st, "Thsi", Windows.Enter("This", "Change")));
            Assert.Equal("This", st.StGetReplacement());
            Assert.Equal(SpellTime.ST_INPUT, Check(st, "Thsi", Windows.Enter("Tiss", "Change")));
            Assert.Equal("Tiss", st.StGetReplacement());
            // Index -1 of the alternate words returns the typed word.
            Assert.Equal("Tiss", st.StGetAlternateWord(-1));
            int result;
            // A single Change stores nothing for later calls: the quiet check fails with result 0,
            // no replacement bit.
            Assert.False(st.SpellWord("Thsi", 0, out result));
            Assert.Equal(0, result);
        }

        [Fact]
        public void ChangeWithEmptyBoxKeepsTheDialogOpen()
        {
            bool open = false;
            // The second step runs only on a later tick, so finding the form still visible there
            // shows that Change with an empty box did not close it.
            int result = Check(new SpellTime(), "Thsi", Windows.Enter("", "Change"), f =>
            {
                open = f.Visible;
                Windows.Press("Ignore")(f);
            });
            Assert.True(open);
            // Only the final Ignore press decides the result.
            Assert.Equal(SpellTime.ST_IGNORE, result);
        }

        [Fact]
        public void ChangeAllRecordsTheReplacement()
        {
            SpellTime st = new SpellTime();
            // Change All stores a replacement used by later quiet checks: the upper-case JONH'S
            // then gets ST_REPLACE, with the replacement given in the same upper case.
            Assert.Equal(SpellTime.ST_REPLACE | SpellTime.ST_ALL, Check(st, "Jonh's", Windows.Enter("John's", "ChangeAll")));
            Assert.Equal("John's", st.StGetReplacement());
            int result;
            Assert.False(st.SpellWord("JONH'S", 0, out result));
            Assert.Equal(SpellTime.ST_REPLACE, result);
            Assert.Equal("JOHN'S", st.StGetReplacement());
        }

        [Fact]
        public void DoubleClickInTheListChangesAll()
        {
            SpellTime st = new SpellTime();
            // OnDoubleClick is protected, so reflection raises the double-click on the combo box
            // as a user's click would.
            MethodInfo doubleClick = typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
            int result = Check(st, "Thsi", f =>
            {
                // The first click of a double-click selects the word.
                ((ComboBox)f.Controls["Box"]).SelectedIndex = 0;
                doubleClick.Invoke(f.Controls["Box"], new object[] { EventArgs.Empty });
            });
            // A double-click on a list entry acts as Change All; the lower-case thsi later gets
            // the stored replacement in lower case.
            Assert.Equal(SpellTime.ST_REPLACE | SpellTime.ST_ALL, result);
            Assert.False(st.SpellWord("thsi", 0, out result));
            Assert.Equal("this", st.StGetReplacement());
        }

        [Fact]
        public void AddAndCancel()
        {
            SpellTime st = new SpellTime();
            int result;
            // Add puts zzyzx in the user dictionary, so it passes afterwards; Cancel gives
            // ST_EXIT.
            Assert.Equal(SpellTime.ST_ADD, Check(st, "zzyzx", Windows.Press("Add")));
            Assert.True(st.SpellWord("zzyzx", 0, out result));
            Assert.Equal(SpellTime.ST_EXIT, Check(st, "Thsi", Windows.Press("Cancel")));
        }

        [Fact]
        public void SpellStringAppliesTheChoices()
        {
            SpellTime st = new SpellTime();
            string output = null;
            int acted = 0;
            // Change All on Thsi also fixes the later thsi (as this) without a dialog, so three
            // misspellings take only two steps and acted is 3.
            Windows w = Windows.Run(() => acted = st.SpellString("Thsi text, thsi tset", out output),
                Windows.Enter("This", "ChangeAll"), Windows.Press("IgnoreAll"));
            Assert.Equal(2, w.StepsDone);
            Assert.Equal("This text, this tset", output);
            Assert.Equal(3, acted);
        }

        [Fact]
        public void SpellStringStopsOnCancel()
        {
            string output = null;
            int acted = -1;
            // Cancel on the second word stops SpellString: no dialog is left for helo and acted
            // counts only the one word answered before it.
            Windows w = Windows.Run(() => acted = new SpellTime().SpellString("Thsi tset helo", out output),
                Windows.Press("Ignore"), Windows.Press("Cancel"));
            Assert.Equal(0, w.Unanswered);
            Assert.Equal(1, acted);
        }

        [Fact]
        public void SessionHistoryIgnoresAndReplacesUntilCleared()
        {
            SpellTime st = new SpellTime();
            int result;
            // With 'I' the word then passes; with 'R' it gets the given replacement.
            st.ToSpellHist("tset", 'I', "");
            st.ToSpellHist("thsi", 'R', "this");
            Assert.True(st.SpellWord("tset", 0, out result));
            Assert.False(st.SpellWord("Thsi", 0, out result));
            Assert.Equal(SpellTime.ST_REPLACE, result);
            // The entry was stored in lower case, yet Thsi matches it and the replacement takes
            // the word's capital.
            Assert.Equal("This", st.StGetReplacement());
            // Clearing drops both entries, so both words fail again and result is 0.
            st.StClearHist();
            Assert.False(st.SpellWord("tset", 0, out result));
            Assert.False(st.SpellWord("Thsi", 0, out result));
            Assert.Equal(0, result);
        }

        [Fact]
        public void UserDictionaryIsSavedSwitchedAndShrunk()
        {
            // A fresh temp folder with copies of the dict35 files keeps the user dictionary writes
            // away from the files beside the test binary.
            string folder = Path.Combine(Path.GetTempPath(), "calvotia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "dict35.*"))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                string dict = Path.Combine(folder, "dict35.d");
                // dict35.u is the user dictionary that goes with dict35.d, as the first reset
                // reports it as the old path.
                string own = Path.Combine(folder, "dict35.u"), other = Path.Combine(folder, "other.u");
                SpellTime st = new SpellTime(dict, 0);
                int result;
                st.ToUserDict("zzyzx");
                Assert.True(st.SpellWord("zzyzx", 0, out result));
                Assert.False(st.SpellWord("zzyzz", 0, out result));
                // A user word is also offered among suggestions.
                Assert.Contains("zzyzx", Windows.Suggestions(st));

                string old = null;
                // StResetUserDict switches the user dictionary and hands back the previous path
                // through old; other.u lacks zzyzx.
                Assert.True(st.StResetUserDict(other, ref old));
                Assert.Equal(own, old);
                Assert.False(st.SpellWord("zzyzx", 0, out result));
                Assert.True(st.StResetUserDict(own, ref old));
                Assert.Equal(other, old);
                Assert.True(st.SpellWord("zzyzx", 0, out result));
                st.ToUserDict("zzyzy");
                // Resetting to null also reports own as the old path; fresh instances then see
                // zzyzx and zzyzy, so both reached dict35.u on disk.
                Assert.True(st.StResetUserDict(null, ref old));
                Assert.Equal(own, old);
                Assert.True(new SpellTime(dict, 0).SpellWord("zzyzx", 0, out result));
                Assert.True(new SpellTime(dict, 0).SpellWord("zzyzy", 0, out result));

                // The deletion reaches both this instance and the file, as a fresh instance shows.
                Assert.True(st.StDelUserWord("zzyzx"));
                Assert.False(st.SpellWord("zzyzx", 0, out result));
                Assert.False(new SpellTime(dict, 0).SpellWord("zzyzx", 0, out result));
            }
            finally
            {
                // The recursive delete removes the copied and written files with the folder.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Each dialog flag switches the button and label texts; Label1 carries the misspelled word
        /// and Label2 the rest of the sentence.
        /// </summary>
        [Theory]
        [InlineData(0, "Ignore", "The word 'tset'", "was not found in the dictionary.")]
        [InlineData(SpellTime.STFLAG_SPANISH_DLG, "Ignorar", "Corrección para -->  tset", "no se encontró en el diccionario.")]
        [InlineData(SpellTime.STFLAG_DUTCH_DLG, "&Doorgaan", "Het woord 'tset'", "komt niet voor in de woordenlijst")]
        [InlineData(SpellTime.STFLAG_GERMAN_DLG, "Ig&norieren", "Das Wort 'tset'", "komt nicht vor im Wörterbuch")]
        [InlineData(SpellTime.STFLAG_FRENCH_DLG, "&Ignorer", "Le 'tset'", "de mot ; n'a pas été trouvé dans le dictionnaire")]
        public void DialogSpeaksTheChosenLanguage(int flag, string ignore, string label1, string label2)
        {
            SpellTime st = new SpellTime();
            // Flag 0 sets no bit, so that case shows the English texts.
            st.StSetFlags(true, flag);
            string[] texts = null;
            Check(st, "tset", f =>
            {
                texts = new[] { f.Controls["Ignore"].Text, f.Controls["Label1"].Text, f.Controls["Label2"].Text };
                Windows.Press("Ignore")(f);
            });
            Assert.Equal(new[] { ignore, label1, label2 }, texts);
        }

        /// <summary>
        /// Finds the demo's one single-line input box and one multi-line report box (Single throws
        /// if there are more), types the text, clicks Spell Check and answers its dialogs.
        /// </summary>
        private static string ClickSpellCheck(frmDemo form, string text, params Action<Form>[] steps)
        {
            List<TextBox> boxes = form.Controls.OfType<TextBox>().ToList();
            TextBox input = boxes.Single(b => !b.Multiline), output = boxes.Single(b => b.Multiline);
            input.Text = text;
            Button spellCheck = form.Controls.OfType<Button>().Single(b => b.Text == "Spell Check");
            // PerformClick runs the whole check before returning, while the timer answers the
            // dialogs it opens.
            Windows w = Windows.Run(spellCheck.PerformClick, steps);
            Assert.Equal(steps.Length, w.StepsDone);
            return output.Text;
        }

        [Fact]
        public void DemoSpellCheckReportsTheChoices()
        {
            using (frmDemo form = new frmDemo())
            {
                form.Show();
                string report = ClickSpellCheck(form, "Thsi is a tset", Windows.Enter("This", "Change"), Windows.Press("Ignore"));
                Assert.Contains("Misspelled words:", report);
                // Report entries use \n and a three-space indent; Thsi had 12 suggestions and tset
                // 2.
                Assert.Contains("Word: Thsi\n   Replacement word: This\n   Number of suggested words: 12", report);
                Assert.Contains("Word: tset\n   Ignored \n   Number of suggested words: 2", report);
                // Words checked counts all four words, misspelled only the two.
                Assert.Contains("Words checked: 4 misspelled words: 2", report);

                // The second run covers the other three answers and their wording in the report.
                report = ClickSpellCheck(form, "Thsi tset zzyzx", Windows.Enter("This", "ChangeAll"), Windows.Press("IgnoreAll"), Windows.Press("Add"));
                Assert.Contains("Change All", report);
                Assert.Contains("Ignored All", report);
                Assert.Contains("Added to the user dictionary", report);
            }
        }
    }
}
