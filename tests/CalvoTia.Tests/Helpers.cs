using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalvoTia.ST;

namespace CalvoTia.Tests
{
    /// <summary>
    /// Answers the modal windows that a call opens, as a user would: the suggestion dialog gets
    /// the given steps, one a timer tick; any other modal window (a message box, the evaluation
    /// notice) is read and closed. A dialog left without steps is cancelled and counted.
    /// </summary>
    internal sealed class Windows
    {
        public readonly List<string> Messages = new List<string>();
        public int StepsDone;
        public int Unanswered;
        private readonly Action<Form>[] steps;

        private Windows(Action<Form>[] steps)
        {
            this.steps = steps;
        }

        public static Windows Run(Action call, params Action<Form>[] steps)
        {
            Windows w = new Windows(steps);
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += w.Tick;
            timer.Start();
            try
            {
                call();
            }
            finally
            {
                timer.Dispose();
            }
            return w;
        }

        private void Tick(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!f.Modal || !f.Visible)
                    continue;
                if (f.Name != "spldlg_suggest")
                {
                    // Mono's message box keeps its text in this field; its title is the form's.
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Messages.Add(text != null ? (string)text.GetValue(f) : f.Text);
                    f.Close();
                }
                else if (StepsDone < steps.Length)
                    steps[StepsDone++](f);
                else
                {
                    Unanswered++;
                    Press("Cancel")(f);
                }
                return;
            }
        }

        public static Action<Form> Press(string button)
        {
            return f => ((Button)f.Controls[button]).PerformClick();
        }

        /// <summary>Puts text into the dialog's box, as a pick from its list when it is there.</summary>
        public static Action<Form> Enter(string text, string button)
        {
            return f =>
            {
                ComboBox box = (ComboBox)f.Controls["Box"];
                int i = box.Items.IndexOf(text);
                if (i >= 0)
                    box.SelectedIndex = i;
                else
                    box.Text = text;
                Press(button)(f);
            };
        }

        public static List<string> Suggestions(SpellTime st)
        {
            List<string> words = new List<string>();
            for (int i = 0; i < st.StGetAlternateWordCount(); i++)
                words.Add(st.StGetAlternateWord(i));
            return words;
        }
    }
}
