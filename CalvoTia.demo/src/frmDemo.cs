/*
 * Runs a Windows Forms demo that passes typed text through a SpellTime checker and reports the
 * words it flags. The constructor builds the controls and creates the SpellTime object, and the
 * button's click handler then uses that object to walk the input one word at a time. Each word
 * goes to SpellWord, and the handler turns the returned how_wrong bit flags into lines of report
 * text before adding a summary of the counts. A separate method writes a UTF-8 test file built
 * from a range of characters.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using CalvoTia.ST;

namespace CalvoTia.demo {
  public class frmDemo : System.Windows.Forms.Form {

    private System.ComponentModel.Container components;
    private System.Windows.Forms.Button              BtnSpellCheck;
    private System.Windows.Forms.Label               Label1;
    private System.Windows.Forms.TextBox             tbInput;
    private System.Windows.Forms.Label               Label2;
    private System.Windows.Forms.TextBox             tbOutput;
    /// <summary>
    /// Created at the end of InitializeComponents; the click handler uses it for parsing, checking
    /// and reading suggestions.
    /// </summary>
    private CalvoTia.ST.SpellTime                  SpellTime;

    /// <summary>
    /// Application.Run blocks until the form closes, and Main then returns 0.
    /// </summary>
    public static int Main(string[] args) {
      Application.Run(new frmDemo());
      return 0;
      }

    public frmDemo() {
      this.Text = "SpellTime Demo";
      InitializeComponents();
      }


    private void InitializeComponents() {
      components = new System.ComponentModel.Container();
      this.Size = new System.Drawing.Size(400, 350);

      BtnSpellCheck = new System.Windows.Forms.Button();
      BtnSpellCheck.Location = new System.Drawing.Point(308, 25);
      BtnSpellCheck.Size =  new System.Drawing.Size(75, 23);
      BtnSpellCheck.TabIndex = 0;
      BtnSpellCheck.Text = "Spell Check";
      BtnSpellCheck.Click += new System.EventHandler(this.BtnSpellCheck_Click);
      this.Controls.Add(this.BtnSpellCheck);

      Label1 = new System.Windows.Forms.Label();
      Label1.Location = new System.Drawing.Point(8, 28);
      Label1.Size = new System.Drawing.Size(275, 23);
      Label1.TabIndex = 0;
      Label1.Text = "Enter text and click the 'Spell Check' button";
      this.Controls.Add(this.Label1);

      tbInput = new System.Windows.Forms.TextBox();
      tbInput.Location = new System.Drawing.Point(8, 50);
      tbInput.Size   = new System.Drawing.Size(375, 23);
      tbInput.TabIndex = 0;
      this.Controls.Add(this.tbInput);

      Label2 = new System.Windows.Forms.Label();
      Label2.Location = new System.Drawing.Point(8, 102);
      Label2.Size = new System.Drawing.Size(275, 23);
      Label2.TabIndex = 0;
      Label2.Text = "Misspelled words and suggestions";
      this.Controls.Add(this.Label2);

      tbOutput = new System.Windows.Forms.TextBox ();
		  tbOutput.Location = new System.Drawing.Point(8, 125);
		  tbOutput.Size = new System.Drawing.Size(375, 185);
		  tbOutput.TabIndex = 0;
      tbOutput.Multiline = true;
      this.Controls.Add(this.tbOutput);

		// Create a SpellTime object 
		  SpellTime = new CalvoTia.ST.SpellTime();
      }


    /// <summary>
    /// Each click appends to tbOutput without clearing it, so earlier reports stay above the new
    /// one.
    /// </summary>
    protected void BtnSpellCheck_Click(object sender, System.EventArgs e) {
		  string in_text = tbInput.Text;
		  string word;

		  int start = 0;
		  int len = in_text.Length;
		  int cur_index = 0, how_wrong = 0;
		  int words_read, bad_words;
       
		  // StParseLine fills word and start and advances cur_index through the ref arguments; the
		  // loop ends when it returns zero or less.
		  word = "";
		  words_read = bad_words = 0;
  
       // loop for every word in the input text
		  while(SpellTime.StParseLine(in_text, ref word, 
								                                          ref start, ref cur_index,len) > 0) {

       // check if there was a possible spelling error
			  if(SpellTime.SpellWord(word, SpellTime.ST_INTERACTIVE, out how_wrong) == false) {
			    // Only the header line depends on this test, which is true just before the first
			    // flagged word; the AppendText calls that follow run for every flagged word.
			    if(bad_words == 0)
				    tbOutput.AppendText("Misspelled words: \n \n");
				    tbOutput.AppendText("\n");
				    tbOutput.AppendText("Word: " + word + "\n");
            // the word may be misspelled, so there are some 'suggested' replacements
            if(True(how_wrong & (SpellTime.ST_REPLACE | SpellTime.ST_INPUT)))
					    tbOutput.AppendText("   Replacement word: "+SpellTime.StGetReplacement()+"\n");
            // ST_IGNORE means the word was ignored; ST_ALL together with it marks the choice as
            // applying to every occurrence.
            if(True(how_wrong & SpellTime.ST_IGNORE)) {
				      if(True(how_wrong & SpellTime.ST_ALL))
					      tbOutput.AppendText("   Ignored All\n");
            else
					    tbOutput.AppendText("   Ignored \n");
            }
           // Change All is reported only when both ST_REPLACE and ST_ALL are set; a single change
           // shows only as a replacement.
           if(True(how_wrong & SpellTime.ST_REPLACE) && True(how_wrong & SpellTime.ST_ALL))
				     tbOutput.AppendText("   Change All\n");
           // ST_ADD is tested separately, so one word can produce several of these report lines.
           if(True(how_wrong & SpellTime.ST_ADD))
				     tbOutput.AppendText("   Added to the user dictionary\n");
			     // The alternate word count is read from the checker after SpellWord has handled
			     // the current word.
			     tbOutput.AppendText("   Number of suggested words: "+SpellTime.StGetAlternateWordCount().ToString()+"\n");
           tbOutput.AppendText("\n");
			     bad_words++;
			     }
		     // Counts every parsed word, flagged or not; for example, two parsed words with one
		     // flagged give "Words checked: 2 misspelled words: 1".
		     words_read++;
		     }
		   tbOutput.AppendText(" \nWords checked: "+words_read+" misspelled words: "+bad_words + "\n");
       }



    /// <summary>
    /// Fills a 300-char buffer. Indexes 0 to 196 hold char codes 127 to 323, and index 199 is NUL.
    /// Indexes 200 to 299 keep the default value of zero, so the string also carries those trailing
    /// NULs into the UTF-8 bytes. OpenOrCreate does not truncate, so the bytes overwrite an
    /// existing file from its start.
    /// </summary>
    public bool WriteTestFile() {
      FileStream f = new FileStream("test.txt", FileMode.OpenOrCreate, FileAccess.Write);
      int count;
      int maxc = 300;
      char[] buffer = new char[maxc];

	// create a string with a range of chars
	    for(count=0;count<198;count++)
		     buffer[count] = (char)(127+count);
	        // Replaces the value the loop stored at index 197.
	        buffer[197] = 'ྠ';
	        buffer[198] = 'ὀ';
        buffer[199] = (char)0;    
        string msgStr = new string(buffer);
        byte[] msgBytes = System.Text.Encoding.UTF8.GetBytes(msgStr);
        f.Write(msgBytes, 0, msgBytes.Length);

        f.Close();
        return true;
        }
       
    /// <summary>
    /// C# will not use an int as a condition, so flag masks go through this helper; for example,
    /// (ST_IGNORE | ST_ALL) &amp; ST_IGNORE is nonzero, so the result is true.
    /// </summary>
    private bool True(int val) {
      return val != 0;
      }

    private bool False(int val) {
      return (val == 0);
      }
    
    }
}
