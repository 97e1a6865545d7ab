/*
 * Spell-checks words and text lines against a compressed dictionary kept in several files that
 * share one base name. SpellInit reads the character set and the per-segment tables from the .I
 * file, the small-word line from .s and the user list from .u. SpellDict reads each two-letter
 * segment of the .d file on first use and decodes its prefix-shared words. SpellString walks a
 * line with StParseLine and passes each word to SpellWord, which tries the session history, exact
 * and lower-case lookups, and then collects scored suggestions and can open a modal dialog. The
 * user list, the session history, SugWord, StReplace and StResult are instance state shared by
 * these calls and the dialog, and static counters drive the evaluation prompts.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System;

namespace CalvoTia.ST
{
    /// <summary>
    /// Holds one loaded dictionary per instance. Lookups need a successful SpellInit first, because
    /// StInitialized stays false until then and SpellDict returns STD_ERROR while it is false.
    /// </summary>
    public class SpellTime : System.ComponentModel.Component
    {
        //
        //  These are all of the constants for the spelling services
        //
        public const System.Int32 ST_MAX_WORD_LEN = 40;   // Maximum word length
        /// <summary>
        /// SugWord has this many slots. Once they are full, a better-scoring candidate overwrites
        /// an existing slot instead of growing the list.
        /// </summary>
        public const System.Int32 ST_MAX_SUG_WORDS = 12;  // Maximum "close" words
        //
        //  These constants are used in the spelling function
        //
        public const System.Int32 ST_GET_ALTERNATES = 0x00000001;
        /// <summary>
        /// Passed to SpellWord's flag. It shares its value with ST_GET_ALTERNATES because that
        /// constant is only read from SpellDict's own flags parameter.
        /// </summary>
        public const System.Int32 ST_INTERACTIVE = 0x00000001;
        public const System.Int32 ST_BEEP = 0x00000002;
        //
        //  These constants are used in Start/SpellInit() control flags
        //
        public const System.Int32 STFLAG_USE_APOSTROPHE = 0x00000001;
        public const System.Int32 STFLAG_SPANISH_DLG = 0x00000002;
        public const System.Int32 STFLAG_APOSTROPHE_JOINER = 0x00000004;
        public const System.Int32 STFLAG_NO_NUM_IN_WORD = 0x00000008;
        public const System.Int32 STFLAG_DUTCH_DLG = 0x00000010;
        public const System.Int32 STFLAG_GERMAN_DLG = 0x00000020;
        public const System.Int32 STFLAG_FRENCH_DLG = 0x00000040;
        /// <summary>
        /// SpellWord lowers a word with ToLower when none of its characters lies between 'a' and
        /// 'z', so all-caps input is looked up in lower case.
        /// </summary>
        public const System.Int32 STFLAG_ALL_CAPS_TO_LOWER = 0x00000080;
        /// <summary>
        /// Turns on SpellWord's second and fourth passes, which retry with Char.ToLower. Those
        /// passes also run without this flag when the character table has no lower-case mapping for
        /// 'A'.
        /// </summary>
        public const System.Int32 STFLAG_CHECK_LOWER_CASE = 0x00000100;
        //
        //  These constants are return values for the SpellWord() call.
        //
        public const System.Int32 ST_IGNORE = 0x00000001;
        /// <summary>
        /// SpellWord results are bits and can combine. For example, a replace choice with ST_ALL
        /// also set makes SpellWord record the replacement in the session history.
        /// </summary>
        public const System.Int32 ST_REPLACE = 0x00000002;
        public const System.Int32 ST_REFRESH = 0x00000004;
        public const System.Int32 ST_TOO_LONG = 0x00000008;
        /// <summary>
        /// Set when SpellDict reports STD_ERROR. SpellString then stops and returns -1.
        /// </summary>
        public const System.Int32 ST_ERROR = 0x00000010;
        public const System.Int32 ST_EXIT = 0x00000020;
        public const System.Int32 ST_ADD = 0x00000040;
        public const System.Int32 ST_INPUT = 0x00000080;
        public const System.Int32 ST_ALL = 0x00000100;
        // 
        // These constants are for the DictSpell function only
        //
        public const System.Int32 STD_FOUND = 1;         // Found, but incorrectly entered word
        public const System.Int32 STD_NOT_FOUND = 0;     // Word not in the Spelling Checker dictionary
        /// <summary>
        /// SpellDict returns this before a dictionary is loaded or when a segment cannot be read
        /// from the .d file.
        /// </summary>
        public const System.Int32 STD_ERROR = -1;

        internal const int ST_SMALL_SIZE = 62;
        //
        internal const byte ST_DISK = 0;
        internal const byte ST_MEM = 1;
        //
        internal const int ST_BUF_SIZE = 2048;                                      // Read buffer size for dictionary files
        internal const int ST_MAX_LIST_LEN = 100000;                                // Largest size of user dictionary list
        internal const char ST_DELIM = '.';
        /// <summary>
        /// Markers inside .d segment data: one starts a new word stream and the other ends a word.
        /// SpellInit widens both to 16-bit values for wide dictionaries.
        /// </summary>
        internal ushort ST_NEW_STREAM = 0xFF; // 255 = 0x0FF							// Characters used in disk files
        internal ushort ST_END_OF_WORD = 0xFE; // 254 = 0x0FE
        /// <summary>
        /// Holds STFLAG_ bits. It is set by the constructor and StSetFlags, and SpellInit resets
        /// it, so StSwitchDict leaves it at 0.
        /// </summary>
        internal int StFlags = 0;
        /// <summary>
        /// False while SpellInit runs and after any failed load. SpellDict refuses to search while
        /// it is false.
        /// </summary>
        internal bool StInitialized;

        /// <summary>
        /// Full path of the dictionary without its extension. SpellInit appends ".d", ".I", ".s"
        /// and ".u" to it.
        /// </summary>
        internal string MainDict;             // Main dictionary file name (must append ---.d, ---.i, ---.s)
        internal string DataDict;             // .D file
        /// <summary>
        /// Entries are stored as "Word," with the first letter (or the second, after a leading
        /// apostrophe) raised to upper case, and each entry ends with a comma.
        /// </summary>
        internal string UserList = "";        // User's dictionary list
        /// <summary>
        /// Only the first line of the .s file. CheckOtherList searches it for ",w,", so each entry
        /// must have a comma on both sides.
        /// </summary>
        internal string SmallWordList = "";   // Static list of all SHORT words (N<=2)
        /// <summary>
        /// Session history holding entries of the form "Word[replacement,". An empty replacement
        /// means the word is ignored for the rest of the session.
        /// </summary>
        internal string AuxList = "";         // Bad spelling list (and correction) 
        /// <summary>
        /// Dictionary codes minus one for the vowel-like characters. They are compared with the
        /// segment table's first index, which is also code minus one.
        /// </summary>
        internal ushort[] StVowelIdx1 = new ushort[256]; // Characters used as first index (rule 1)
        /// <summary>
        /// Dictionary codes of the vowel-like characters. StTotalVowels gives how many entries are
        /// in use.
        /// </summary>
        internal ushort[] StVowelIdx2 = new ushort[256]; // Characters used as second index (rule 2)

        /// <summary>
        /// These tables are indexed [code of first letter - 1, code of second letter]. This pointer
        /// is the byte offset of that segment in the .d file.
        /// </summary>
        internal int[,] IndexPtr;			// Starting points for each segment
        /// <summary>
        /// Decoded segment data, filled lazily by SpellDict and cached for the life of the loaded
        /// dictionary.
        /// </summary>
        internal ushort[,][] DictData;	// Char points for each segment
        internal int[,] IndexSize;		// One byte sizes for each segment
        internal int[,] IndexHalfSize;	// Pointers to words beginning with consonant
        /// <summary>
        /// Byte length of each segment. Zero means no word starts with that letter pair.
        /// </summary>
        internal byte[,] IndexLoc;		// Status flags; 1=loaded, 0=unloaded
        /// <summary>
        /// Parallel character tables read from the .I file. Entry i of each pair shares dictionary
        /// code i+1.
        /// </summary>
        internal ushort[] UprChar = null;
        internal ushort[] LwrChar = null;
        /// <summary>
        /// DictToLwr maps a dictionary code to its lower-case character. The other maps are indexed
        /// by character minus BaseUprChar or BaseLwrChar.
        /// </summary>
        internal ushort[] DictToLwr = null;
        internal ushort[] UprToLwr = null;
        internal ushort[] LwrToUpr = null;
        /// <summary>
        /// Gives the dictionary code, from 1 upward, of a lower-case character. Zero marks a
        /// character that is in the span but not in the table.
        /// </summary>
        internal ushort[] LwrToDict = null;

        /// <summary>
        /// One more than the character count in the .I file, because code 0 is not used for any
        /// character.
        /// </summary>
        internal ushort StSize;
        /// <summary>
        /// Suggestions from the last SpellDict call. Only the first TotalSugWords entries are
        /// meaningful.
        /// </summary>
        internal string[] SugWord = new string[ST_MAX_SUG_WORDS];   // Suggest array
        /// <summary>
        /// Highest prefix level a segment code can carry. Codes above (StMaxLevels+1)*StSize are
        /// treated as markers.
        /// </summary>
        internal int StMaxLevels;
        internal int RevId;
        /// <summary>
        /// Set by ReadDictRev from the index trailer. When set, segment data is read as 16-bit
        /// values and offsets are halved.
        /// </summary>
        internal bool IsWideDict;
        internal int IndexFileLen;
        internal ushort BaseUprChar;
        internal ushort BaseLwrChar;
        internal ushort LastUprChar;
        internal ushort LastLwrChar;
        internal string StUserDict;
        internal string TempString;
        internal int DlgX;
        internal int DlgY;
        /// <summary>
        /// Reset to 0 at the start of every SpellDict call, so it describes only the most recent
        /// lookup.
        /// </summary>
        internal int TotalSugWords;
        /// <summary>
        /// Replacement text from the history or the dialog. SpellString splices it into the line
        /// when it is not empty.
        /// </summary>
        internal string StReplace;
        /// <summary>
        /// Result bits of the current SpellWord call. CheckSpellHist and the dialog add to it
        /// before SpellWord returns it.
        /// </summary>
        internal int StResult;
        /// <summary>
        /// Set just before the dialog opens, so the dialog can read the word being checked.
        /// </summary>
        internal string CurInputWord;
        /// <summary>
        /// Count of entries in use in StVowelIdx1 and StVowelIdx2. It grows past 7 for 55-code
        /// alphabets and for each StAddVowel character.
        /// </summary>
        internal int StTotalVowels;

        /// <summary>
        /// With no name, SpellInit looks for "dict35.d" relative to the current folder and uses no
        /// flags.
        /// </summary>
        public SpellTime()
        {
            SpellInit("", 0);
        }
        public SpellTime(string DictName, int flags)
        {
            SpellInit(DictName, flags);
        }
        //
        // StSwitchDict -- Switch to a different dictionary size
        //
        public bool StSwitchDict(string DictName)
        {
            // SpellInit clears StInitialized at once and sets it again only on success, so a
            // failed switch leaves lookups returning STD_ERROR. It also passes 0 as flags, so
            // StFlags has to be set again after switching.
            StInitialized = true;
            return SpellInit(DictName, 0);
        }
        private bool SpellInit(string DictName, int flags)
        {
            int i, j;
            System.IO.BinaryReader rdr = null;
            System.IO.StreamReader sr;
            bool emptyName;

            // Remembered before the default name is substituted, so the failure message can tell a
            // missing default apart from a bad explicit name.
            emptyName = (DictName == "");
            // Runs the license check with no key supplied on every load. The static eval state it
            // may clear controls the prompts shown by DrawEval.
            CheckEval(false, "");
            if (DictName == "") DictName = "dict35.d";
            StFlags = flags;
            StInitialized = false;

            if (!LocateDict(DictName))
            {
                if (emptyName)
                    MessageBox.Show("Dictionary files not accessible in the current folder or in any search folders.");
                else
                    MessageBox.Show("Dictionary file not accessible: " + DictName);
                return false;
            }
            DataDict = MainDict + ".d";
            TempString = MainDict + ".I";
            // Records the length of the .I file, so the index file must already exist at this
            // point.
            IndexFileLen = GetFileLength(TempString);
            // ReadDictRev checks the trailer and sets IsWideDict before any tables are read,
            // because the marker values and StMaxLevels below depend on it.
            if (!ReadDictRev(TempString))
                return false;
            try
            {
                rdr = new System.IO.BinaryReader(System.IO.File.OpenRead(TempString));
                // Layout read here: one ushort count, that many upper-case chars, then as many
                // lower-case chars. Three square Int32 tables follow, each sized for the
                // incremented count.
                StSize = rdr.ReadUInt16();		// First ushort is size
                UprChar = new ushort[StSize + 1];
                LwrChar = new ushort[StSize + 1];
                for (i = 0; i < StSize; i++)
                    UprChar[i] = rdr.ReadUInt16();
                for (i = 0; i < StSize; i++)
                    LwrChar[i] = rdr.ReadUInt16();
            }
            catch
            {
                if (rdr != null) rdr.Close();
                MessageBox.Show("Error reading the character set from the dictionary file");
                return false;
            }
            // Example: a count of 54 becomes 55, giving character codes 1..54, and each segment
            // table then holds 55*55 = 3025 Int32 values.
            StSize++;
            if (IsWideDict)
            {
                StMaxLevels = 10;
                ST_NEW_STREAM = 0xFFFF;
                ST_END_OF_WORD = 0xFFFE;
            }
            else
            {
                // Example: with StSize 55, (255-3)/55 = 4 and 4-2 = 2. Byte codes above 3*55 = 165
                // are then markers rather than characters.
                StMaxLevels = (255 - 3) / StSize - 2;
            }
            IndexPtr = new int[StSize, StSize];
            DictData = new ushort[StSize, StSize][];
            IndexSize = new int[StSize, StSize];
            IndexHalfSize = new int[StSize, StSize];
            IndexLoc = new byte[StSize, StSize];
            // Must follow the increment, because BuildCharMap's loops stop at StSize-1, which is
            // the real character count.
            BuildCharMap();
            // Uses the reader still open from the character read. The pointer, size and half-size
            // tables follow one another in row-major order.
            for (i = 0; i < StSize; i++)
            {
                for (j = 0; j < StSize; j++)
                    try
                    {
                        IndexPtr[i, j] = rdr.ReadInt32();
                    }
                    catch
                    {
                        rdr.Close();
                        MessageBox.Show("Error reading the index pointers from the dictionary file");
                        return false;
                    }
            }
            for (i = 0; i < StSize; i++)
            {
                for (j = 0; j < StSize; j++)
                    try
                    {
                        IndexSize[i, j] = rdr.ReadInt32();
                    }
                    catch
                    {
                        rdr.Close();
                        MessageBox.Show("Error reading the index sizes from the dictionary file");
                        return false;
                    }
            }
            for (i = 0; i < StSize; i++)
            {
                for (j = 0; j < StSize; j++)
                    try
                    {
                        IndexHalfSize[i, j] = rdr.ReadInt32();
                    }
                    catch
                    {
                        rdr.Close();
                        MessageBox.Show("Error reading the index break data from the dictionary file");
                        return false;
                    }
            }
            rdr.Close();
            // Every segment starts unloaded. SpellDict reads each from disk the first time a
            // lookup needs it.
            for (i = 0; i < StSize; i++)
            {
                for (j = 0; j < StSize; j++)
                    IndexLoc[i, j] = ST_DISK;
            }
            TempString = MainDict + ".s";
            try
            {
                sr = File.OpenText(TempString);
            }
            catch
            {
                MessageBox.Show("Can not open the small word dictionary file.");
                return false;
            }
            try
            {
                // Only the first line is kept, so the whole small-word list must sit on one line.
                SmallWordList = sr.ReadLine();
            }
            catch
            {
                MessageBox.Show("Error reading the small word dictionary file");
                return false;
            }
            sr.Close();
            // The user list shares the dictionary's base name. ReadUserDict treats a missing file
            // as an empty list rather than an error.
            StUserDict = MainDict + ".u";	// Set user dictionary name
            if (!ReadUserDict(StUserDict))
                return false;
            // -1 for both coordinates asks for a centred dialog.
            DlgX = -1;					// Default to center screen
            DlgY = -1;
            TotalSugWords = 0;			// None so far
            StReplace = "";				// None so far
            // Seeds seven fixed dictionary codes as the vowel set. They are listed as codes, not
            // characters, and are used by SpellDict's alternate search.
            StTotalVowels = 7;
            StVowelIdx2[0] = 1;
            StVowelIdx2[1] = 5;
            StVowelIdx2[2] = 9;
            StVowelIdx2[3] = 15;
            StVowelIdx2[4] = 21;
            StVowelIdx2[5] = 23;
            StVowelIdx2[6] = 25;
            // For a 55-code table whose layout passes this check, each seeded code plus 26 is also
            // added. That doubles the set to 14 entries.
            if (StSize == 55 && UprChar[0] == 'A' && UprChar[26] == 'a')
            {
                for (i = 0; i < StTotalVowels; i++)
                    StVowelIdx2[i + 7] = (byte)(StVowelIdx2[i] + 26);
                StTotalVowels *= 2;
            }
            // Characters added with StAddVowel are turned into codes here. Each must lie inside
            // the table's lower-case span, because it is used as an offset into LwrToDict.
            for (i = 0; i < AddVowelCount; i++)
            {
                StVowelIdx2[StTotalVowels] = LwrToDict[AddVowel[i] - BaseLwrChar];
                StTotalVowels++;
            }
            // The first-letter list is one less than the code, matching how SpellDict forms the
            // segment's first index.
            for (i = 0; i < StTotalVowels; i++)
                StVowelIdx1[i] = (byte)(StVowelIdx2[i] - 1);
            StInitialized = true;
            return true;
        }
        //
        // StParseLine -- Parse out the words and numbers from an ASCII line
        //			   
        public System.Int32 StParseLine(System.String CurLine, ref System.String OutCurWord, ref System.Int32 WordIndex, ref System.Int32 CurIndex, System.Int32 LineLen)
        {
            // Returns the length of the next checkable word at or after CurIndex. It stores the
            // word in OutCurWord and its start in WordIndex, and leaves CurIndex just past it. It
            // returns 0 when the line has no more words, so callers loop and pass CurIndex back
            // in.
            System.Int32 i, WordLen;
            System.Char InChar;
            // Sized for ST_MAX_WORD_LEN characters plus one spare slot.
            System.Char[] CurWord = new char[41];

            bool done = false;
            bool isNumber, isHttp, isEmail;
            System.Int32 dotCount;
            System.String firstWord;
            System.Int32 CurIndexSaved = -1;
            // Cleared after a false e-mail match. On the rescan of the same text, '@' then acts as
            // a separator.
            bool firstPass = true;

            // Each pass scans one token. Skipped tokens (numbers, URLs, e-mail addresses) restart
            // the scan from where the last pass stopped.
            do
            {
                done = false;
                isEmail = false;
                isNumber = false;
                isHttp = false;
                dotCount = 0;
                WordLen = 0;
                CurIndexSaved = CurIndex;
                while (CurIndex < LineLen)
                {
                    bool addChar = false;
                    InChar = CurLine[CurIndex];
                    // Here done means an apostrophe was seen in the current token. It is cleared
                    // again whenever a separator is skipped before a word starts.
                    if (InChar == '\'')
                        done = true;
                    // A leading apostrophe is never kept. Apostrophes elsewhere become part of a
                    // word only when the character table counts them as letters.
                    if (InChar == '\'' && WordLen == 0 && False(StFlags & STFLAG_USE_APOSTROPHE))
                        addChar = false;
                    else if (True(StFlags & STFLAG_NO_NUM_IN_WORD) && (InChar >= '0') && (InChar <= '9'))
                    {
                        // Digits are taken only under STFLAG_NO_NUM_IN_WORD, and such a token is
                        // then skipped whole. Without the flag, digits end a word like any
                        // separator.
                        isNumber = true;
                        addChar = true;
                    }
                    else if (StIsUpper(InChar) || StIsLower(InChar))
                        addChar = true;
                    // Left deliberately unfolded to improve readability
                    else if (InChar == ':' && !isEmail && WordLen > 0) // Found http/ftp
                    {
                        // A colon right after "http" or "ftp" marks a URL. From then on '.' and
                        // '/' stay in the token, and the whole token is skipped.
                        firstWord = new string(CurWord, 0, WordLen);
                        if (String.Compare(firstWord, "http", true) == 0 ||
                            String.Compare(firstWord, "ftp", StringComparison.CurrentCulture) == 0)
                        {
                            isHttp = true;
                            addChar = true;
                        }
                    }
                    else if (InChar == '@' && WordLen > 0 && firstPass != false && !isHttp)
                    {
                        // we found an email address
                        isEmail = true;
                        // After '@', dots are counted. The token counts as an e-mail address only
                        // if exactly one dot follows.
                        addChar = true;
                    }
                    else if (isHttp && (InChar == '.' || InChar == '/'))
                        addChar = true;
                    else if (isEmail && InChar == '.')
                    {
                        dotCount++;
                        addChar = true;
                    }
                    // A character that is not part of a word ends a started word. Before a word
                    // starts it is just skipped.
                    if (!addChar)
                    {
                        if (WordLen > 0)
                            break;
                        CurIndex++;
                        done = false;
                        continue;
                    }
                    CurWord[WordLen] = InChar;
                    if (WordLen == 0)
                        WordIndex = CurIndex;
                    CurIndex++;
                    WordLen++;
                    // A run longer than 40 characters is cut here, and the rest of it is returned
                    // by the next call as a separate word.
                    if (WordLen == ST_MAX_WORD_LEN)
                        break;
                }
                if (WordLen > 0)
                {
                    // With the joiner flag, a word containing an apostrophe is cut at that
                    // apostrophe, and the next call resumes just after it.
                    if (True(StFlags & STFLAG_APOSTROPHE_JOINER) && done)
                        WordLen = ApplyApostropheSplitter(CurWord, WordLen, ref CurIndex);
                    OutCurWord = new string(CurWord, 0, WordLen);
                    // Skipped tokens loop back for the next word instead of being returned, so
                    // callers never see numbers or URLs.
                    if (True(StFlags & STFLAG_NO_NUM_IN_WORD) && isNumber)
                        continue;
                    else if (isHttp)
                        continue;
                    else if (isEmail)
                    {
                        // With a dot count other than 1, the scan rewinds to the token's start and
                        // runs again with firstPass false, so the parts around '@' come back as
                        // ordinary words.
                        if (dotCount != 1)
                        {
                            // this was not an email
                            CurIndex = CurIndexSaved;
                            firstPass = false;
                        }
                        continue;
                    }
                    else
                    {
                        // This drops a token made only of digits. That can happen only when digits
                        // were collected.
                        for (i = 0; i < WordLen; i++)
                            if ((CurWord[i] < '0') || (CurWord[i] > '9'))
                                break;
                        if (i == WordLen)
                            continue;
                    }
                    return WordLen;
                }
                else
                    return 0;
            } while (true);

        }
        /// <summary>
        /// Example: for "don't" (length 5) with CurIndex just past the 't', the apostrophe is at
        /// i=3. CurIndex moves back 2 and forward 1 to point at 't', and the method returns 3, so
        /// the word is "don".
        /// </summary>
        private int ApplyApostropheSplitter(System.Char[] CurWord, int WordLen, ref int CurIndex)
        {
            // Look for the first occurence of an apostrophe other than the first character
            var i = 1;
            while (i < WordLen)
            {
                if (CurWord[i] == '\'')
                    break;
                i++;
            }
            if (i < WordLen)
            {
                CurIndex = CurIndex - (WordLen - i);
                CurIndex = CurIndex + 1;
                WordLen = i;
            }
            return WordLen;
        }
        //
        // SpellString - Spell check a string, and optionally show suggestions for replacements and prompt
        //			   - for replacements with the show option.  This function will allow you to spell check
        //			   - any number of text lines and pass in each one to be checked.
        // 
        public System.Int32 SpellString(System.String InString, out System.String OutBuf)
        {
            // Returns how many words were acted on, -1 on a lookup error, or the count so far if
            // the user leaves the dialog. OutBuf carries the line with any replacements applied.
            System.String CurWord = "";
            System.Int32 Status;
            System.Int32 WordErrors = 0;

            // Counts this as an interactive use for the evaluation prompt.
            DrawEval(true);
            OutBuf = InString;
            System.Int32 WordIndex, CurIndex;
            WordIndex = CurIndex = 0;
            int InLen = InString.Length;
            // Parses OutBuf rather than InString, so scanning continues over text already changed
            // by earlier replacements.
            while ((Status = StParseLine(OutBuf, ref CurWord, ref WordIndex, ref CurIndex, InLen)) > 0)
            {
                System.Int32 TestResults;
                // A quiet lookup comes first. The dialog is opened only for words that this lookup
                // rejects.
                if (!SpellWord(CurWord, 0, out TestResults))
                {
                    if (True(ST_ERROR & TestResults)) return -1; // There was a problem -- exit
                    SpellWord(CurWord, ST_INTERACTIVE, out TestResults);
                    if (True(TestResults & ST_ERROR)) return -1; // There was a problem -- exit
                    if (True(TestResults & ST_EXIT)) return WordErrors;
                    // ReplaceWord moves CurIndex and InLen by the length change, so parsing
                    // resumes right after the new text.
                    if (StReplace.Length > 0)
                        OutBuf = ReplaceWord(OutBuf, CurWord, WordIndex, ref CurIndex, ref InLen, StReplace);
                    // Any choice other than exit or refresh counts as one word error, including
                    // ignore and add.
                    if (True(TestResults & (ST_ADD | ST_INPUT | ST_REPLACE | ST_IGNORE))) WordErrors++;
                }
            }
            return WordErrors;
        }

        //------------------------------------------------------------------------------

        public System.Boolean SpellWord(string InputWord, System.Int32 flag, out System.Int32 ResultCode)
        {
            // Returns true when the word is accepted. Otherwise it returns false, with ResultCode
            // holding ST_ bits and SugWord holding suggestions matched to the input's case. With
            // ST_INTERACTIVE it also opens the dialog and records the user's choice.
            DrawEval(True(flag & ST_INTERACTIVE));

            ResultCode = StResult = 0;
            StReplace = "";

            int InLen = InputWord.Length;
            // A word over 40 characters is rejected with ST_TOO_LONG before any lookup.
            if (InLen > ST_MAX_WORD_LEN)
            {
                ResultCode = StResult = ST_TOO_LONG;
                return false;
            }

            // Check for UPR word from IE Multi-Check Plug-in
            if ((StFlags & STFLAG_ALL_CAPS_TO_LOWER) != 0)
            {
                // Only ASCII 'a' to 'z' are checked, so a word with no such letters counts as all
                // caps.
                int i;
                for (i = 0; i < InLen; i++)
                    if ((InputWord[i] >= 'a') && (InputWord[i] <= 'z')) break;
                if (i == InLen) InputWord = InputWord.ToLower();
            }

            // Lowers only the characters that the dictionary table maps. Other characters stay as
            // they are.
            string AscWord = StStrLwr(InputWord);

            // Look for end of word apostrophe
            if (False(StFlags & STFLAG_USE_APOSTROPHE))
            {
                // Unless apostrophes are allowed, a possessive is stripped before lookup: "cat's"
                // becomes "cat" and "cats'" becomes "cats". SpellConvert puts the ending back on
                // suggestions.
                if (InLen >= 2 && AscWord[InLen - 1] == 's' && AscWord[InLen - 2] == '\'')
                {
                    InLen -= 2;
                    AscWord = AscWord.Substring(0, InLen);
                }
                else if (InLen > 1 && AscWord[InLen - 1] == '\'')
                {
                    InLen--;
                    AscWord = AscWord.Substring(0, InLen);
                }

            }

            // Check for one letter word - call it spelled correctly.
            if (InLen == 1) return true;

            int d;

            // First check for previous entries in spelling session History list
            if (CheckSpellHist(AscWord, InLen))
            {
                // A history hit also sets StReplace. It gets the input's capitalisation here, so
                // the caller can splice it in directly.
                if (StReplace.Length != 0)
                    StReplace = SpellConvert(StReplace, InputWord);
                ResultCode = StResult;
                if (True(StResult & ST_REPLACE))
                    return false; // Word should be replaced
                return true; // Word was previously told to be Ignored or Added to dictionary
            }

            // First pass -- look for the word as it is
            if ((d = SpellDict(AscWord, InLen, 0)) == STD_FOUND)
            {
                // StResult is normally 0 here. Only CheckSpellHist sets bits before this point.
                ResultCode = StResult;
                return true;
            }
            // Second pass -- look for the lower case word
            if ((StFlags & STFLAG_CHECK_LOWER_CASE) != 0 || StToLower('A') == 'A')
            {
                // Lowers with Char.ToLower, which covers characters that the table-based StStrLwr
                // leaves unchanged.
                int i, WordLen = AscWord.Length;
                string LwrWord = "";
                for (i = 0; i < WordLen; i++)
                {
                    char InChar = System.Char.ToLower(AscWord[i]);
                    LwrWord += InChar;
                }
                if ((d = SpellDict(LwrWord, InLen, 0)) == STD_FOUND)
                {
                    ResultCode = StResult;
                    return true;
                }
            }
            // d holds the result of the last pass that ran, so an unreadable segment stops the
            // search before suggestions are gathered.
            if (d == STD_ERROR)
            {
                ResultCode = StResult = ST_ERROR;
                return false;
            }
            // Third pass -- Go ahead and look for poorly spelled correct choices
            if ((d = SpellDict(AscWord, InLen, ST_GET_ALTERNATES)) == STD_FOUND)
            {
                // With ST_GET_ALTERNATES, SpellDict still returns STD_FOUND for an exact entry or
                // a list match. Otherwise it refills SugWord with scored candidates.
                ResultCode = StResult;
                return true;
            }
            // Fourth pass -- look for poorly spelled choices of the lower case word
            if ((StFlags & STFLAG_CHECK_LOWER_CASE) != 0 || StToLower('A') == 'A')
            {
                // Each SpellDict call clears TotalSugWords first, so when this pass runs, the
                // suggestions come from the lower-case word alone.
                int i, WordLen = AscWord.Length;
                string LwrWord = "";
                for (i = 0; i < WordLen; i++)
                {
                    char InChar = System.Char.ToLower(AscWord[i]);
                    LwrWord += InChar;
                }
                if ((d = SpellDict(LwrWord, InLen, ST_GET_ALTERNATES)) == STD_FOUND)
                {
                    ResultCode = StResult;
                    return true;
                }
            }
            if (d == STD_ERROR)
            {
                ResultCode = StResult = ST_ERROR;
                return false;
            }

            // Now match capitalization
            int j;
            // Copies the input's capitals and any stripped possessive ending onto each suggestion
            // before they are shown or returned.
            for (j = 0; j < TotalSugWords; j++)
                SugWord[j] = SpellConvert(SugWord[j], InputWord);

            // A non-interactive call stops here with SugWord filled, so StGetAlternateWord can
            // read the suggestions.
            if (False(flag & ST_INTERACTIVE))
            {
                ResultCode = StResult;
                return false;
            }

            // Show the modal dialog box...
            System.Windows.Forms.Form dialog = new spldlg_suggest(this);

            // Set before ShowDialog because the dialog, given this instance, reads the current
            // word from here.
            CurInputWord = InputWord;
            // Anything other than OK counts as leaving the check. StResult and StReplace are read
            // after the dialog closes, so whatever the dialog stored there decides what follows.
            bool ret = DialogResult.OK == dialog.ShowDialog();
            dialog.Dispose();

            // ST_REFRESH is always added after the dialog, and ST_EXIT is added when the user
            // leaves.
            if (!ret) StResult |= ST_EXIT;
            StResult |= ST_REFRESH;
            // An ignore-all choice goes into the session history with an empty replacement, so
            // later copies of the word are accepted without a lookup.
            if (True(StResult & ST_IGNORE) && True(StResult & ST_ALL))
            {
                ToSpellHist(AscWord, 'I', "");
            }
            else if (True(StResult & ST_REPLACE) || True(StResult & ST_INPUT))
            {
                // The history stores the replacement lowered and without a possessive ending. The
                // caller still gets StReplace in the case the user typed.
                string SavCase = StReplace;
                StReplace = StStrLwr(StReplace);
                InLen = StReplace.Length;
                if (False(StFlags & STFLAG_USE_APOSTROPHE))
                {
                    if (InLen >= 2 && StReplace[InLen - 1] == 's' && StReplace[InLen - 2] == '\'')
                    {
                        InLen -= 2;
                        StReplace = StReplace.Substring(0, InLen);
                    }
                    else if (InLen > 1 && StReplace[InLen - 1] == '\'')
                    {
                        InLen--;
                        StReplace = StReplace.Substring(0, InLen);
                    }
                }
                // Only an "all" choice is remembered. A single replace affects just this
                // occurrence.
                if (True(StResult & ST_ALL))
                    ToSpellHist(AscWord, 'R', StReplace);	// Set history to replace word
                StReplace = SavCase;
            }
            else if (True(StResult & ST_ADD))
            {
                // Adds the lowered word to the in-memory list only. It reaches disk when
                // UpdateUserDict runs from StResetUserDict or StDelUserWord.
                ToUserDict(AscWord);
            }
            ResultCode = StResult;
            return false;
        }
        //
        // SpellDict -- Compare with just the main dictionary
        //			-  
        //
        public int SpellDict(string CheckWord, int CheckWordLen, int flags)
        {
            // Without ST_GET_ALTERNATES, this searches the segment of the word's first two
            // letters, and only the part chosen by its third letter, for an exact entry. With the
            // flag, it also scans segments where a vowel-like first or second letter is replaced
            // by each other one, scores every entry into SugWord, and adds user-list words.
            int i;
            int b, c;
            int f = 0;
            int FirstLev1Idx = 0;
            int SecondLev1Idx;
            int BestMatchIdx, BestMatchCount = -1;
            int[] CurSegIdx = new int[11];
            int[] SugWordMatch = new int[ST_MAX_SUG_WORDS];
            bool done, isnl, mustMatch;
            bool foundFirst = false;
            bool foundSecond = false;
            int d = 0;
            int u = 0;
            int ForceIdx, MemStrLen;
            char[] TestWord = new char[41];
            string TestWordStr;
            ushort[] MemStr = new ushort[41];
            ushort[] TempWord = new ushort[100];
            ushort[] MemPtr;
            ushort CurChar;
            System.IO.BinaryReader rdr = null;
            int dwords;
            string FirstWord;

            // Returns STD_ERROR while no dictionary is loaded.
            if (!StInitialized)
                return STD_ERROR;
            // Suggestions are cleared on every call, so SugWord never mixes results from two
            // lookups.
            TotalSugWords = 0;
            mustMatch = (flags & ST_GET_ALTERNATES) != 0;
            if (CheckWordLen == 0)
                return STD_NOT_FOUND;
            if (CheckWordLen > ST_MAX_WORD_LEN)
                return STD_NOT_FOUND;
            // Don't check these lists unless words fail (Loaded on Start)
            if (CheckOtherList(CheckWord, CheckWordLen))
                return STD_FOUND;
            // Words of one or two letters are found only through the small-word and user lists.
            if (CheckWordLen <= 2)
                return (STD_NOT_FOUND);
            // Characters outside the loaded lower-case span have no dictionary code.
            for (i = 0; i < CheckWordLen; i++)
                if (CheckWord[i] < BaseLwrChar || CheckWord[i] > LastLwrChar)
                    return STD_NOT_FOUND;
            // Put removed first two ushorts back on
            for (i = 2; i < CheckWordLen; i++)
            {
                // MemStr gets the codes of the third and later letters, ending in 0, because the
                // segment index [b, c] already stands for the first two. A five-letter word gives
                // three codes and a 0.
                CurChar = CheckWord[i];
                MemStr[i - 2] = LwrToDict[CurChar - BaseLwrChar];
            }
            MemStr[i - 2] = 0;
            // Minimum score and minimum length for a suggestion, as 60% of the word length rounded
            // down. A 7-letter word gives 42/10 = 4.
            ForceIdx = CheckWordLen * 6 / 10;
            BestMatchIdx = -1;
            CurChar = CheckWord[0];
            // b is the first letter's code minus one, the row index of the segment tables.
            b = LwrToDict[CurChar - BaseLwrChar] - 1;
            // Find best match 1st Level 1 index
            for (d = 0; d < StTotalVowels; d++)
                if (StVowelIdx1[d] == b)
                    break;
            // foundFirst records whether the first letter is in the vowel set. In alternate mode
            // only such letters are swapped for other vowels.
            if (d < StTotalVowels)
            {
                FirstLev1Idx = d;
                foundFirst = true;
            }
            // Find best match 2nd Level 1 index
            CurChar = CheckWord[1];
            c = LwrToDict[CurChar - BaseLwrChar];
            for (u = 0; u < StTotalVowels; u++)
                if (StVowelIdx2[u] == c)
                    break;
            // SecondLev1Idx remembers where the second letter sits in the vowel set, so the cycle
            // below can tell when it has gone all the way round.
            SecondLev1Idx = u;
            if (u < StTotalVowels)
                foundSecond = true;
            // Do Lagest Dictionary Segment Collection
            if (b < 0 || b >= StSize)
                return STD_NOT_FOUND;
            // A code of 0, meaning a character not in the table, makes b negative and ends the
            // lookup here.
            if (c < 0 || c >= StSize)
                return STD_NOT_FOUND;
            // In exact mode the loop body runs once. In alternate mode it repeats for each vowel
            // substitution until both cycles return to their starting letters.
            while (true)
            {
                int InByteLen;
                i = f = 0;
                // A zero size means no entries begin with this letter pair, so no file access is
                // needed.
                InByteLen = IndexSize[b, c];
                if (InByteLen != 0)
                {
                    /*************************************************************************/
                    /** Before we even search, we must have the word in memory!!            **/
                    /*************************************************************************/
                    if (IndexLoc[b, c] == ST_DISK)
                    {
                        try
                        {
                            // The .d file is opened again for each segment that has not been
                            // loaded, and read from that segment's offset.
                            rdr = new System.IO.BinaryReader(System.IO.File.OpenRead(DataDict));
                            rdr.BaseStream.Seek(IndexPtr[b, c], System.IO.SeekOrigin.Begin);
                            if (IsWideDict)
                            {
                                // In wide dictionaries the size is in bytes, so half as many
                                // 16-bit values are read. One extra zero slot is allocated in each
                                // case.
                                dwords = InByteLen / 2;
                                DictData[b, c] = new ushort[dwords + 1];
                                for (i = 0; i < dwords; i++)
                                    DictData[b, c][i] = rdr.ReadUInt16();
                            }
                            else
                            {
                                DictData[b, c] = new ushort[InByteLen + 1];
                                for (i = 0; i < InByteLen; i++)
                                    DictData[b, c][i] = rdr.ReadByte();
                            }
                            rdr.Close();
                        }
                        catch
                        {
                            if (rdr != null) rdr.Close();
                            MessageBox.Show("Error reading the main dictionary", "SpellDict");
                            return STD_ERROR;
                        }
                        IndexLoc[b, c] = ST_MEM;
                    }
                    MemPtr = DictData[b, c];

                    int First = 0;
                    int Last = InByteLen;
                    // Exact lookups search only half of the segment. Entries whose third-letter
                    // code is below StSize/2 lie before IndexHalfSize, and the rest lie after it.
                    // Example: with StSize 55, codes 1..26 search the first part.
                    if (mustMatch == false)
                    {
                        if (LwrToDict[CheckWord[2] - BaseLwrChar] < (StSize / 2))
                            Last = IndexHalfSize[b, c];
                        else
                            First = IndexHalfSize[b, c];
                    }
                    // The stored bounds are byte offsets, so they are halved to index 16-bit data.
                    if (IsWideDict)
                    {	// Adjust to ushort values within buffer
                        Last = Last / 2;
                        First = First / 2;
                    }

                    if (Last != 0)
                    {
                        MemStrLen = 0;
                        isnl = false;
                        done = true;
                        // Decodes one word per inner pass into TempWord, leaving First on the
                        // marker that ended it. The pre-increment then steps past that marker when
                        // the next pass starts.
                        while (true)
                        {
                            if (First >= Last) break;
                            for (++First; First < Last; ++First)
                            {
                                CurChar = MemPtr[First];
                                // Values above the level range are markers. A new-stream marker
                                // resets the prefix state, any other value except end-of-word is
                                // kept as a final character, and then the word is checked.
                                if (CurChar > (StMaxLevels + 1) * (StSize))
                                {
                                    if (CurChar == ST_NEW_STREAM)
                                    {
                                        MemStrLen = f = 0;
                                        done = true;
                                        continue;
                                    }
                                    else if (CurChar != ST_END_OF_WORD)
                                    {
                                        TempWord[MemStrLen] = CurChar;
                                        MemStrLen++;
                                    }
                                    isnl = true;
                                    break;
                                }
                                else if (CurChar > StSize)
                                {
                                    // A level code a = (code-1)/StSize shares a prefix. A deeper
                                    // level saves the current length as its start, and a return to
                                    // a shallower or equal level cuts the word back to that saved
                                    // length. Example with StSize 55: code 60 gives level 1 and
                                    // letter code 5.
                                    int a = (CurChar - 1) / StSize;
                                    if (a > f)
                                        CurSegIdx[a] = MemStrLen;
                                    else
                                        MemStrLen = CurSegIdx[a];
                                    f = a;
                                    done = false;
                                }
                                else
                                {
                                    // A plain code right after a finished word starts the next
                                    // word from nothing.
                                    if (isnl)
                                        MemStrLen = f = 0;
                                }
                                // While still in the first run after a stream marker, a code that
                                // differs from the searched word at the same position rules out
                                // the whole stream. The scan jumps to the next stream marker, one
                                // step early because the loop's ++First lands on it.
                                if (done && CurChar != MemStr[MemStrLen] && !mustMatch)
                                {
                                    First = FarByteIndex(MemPtr, First, ST_NEW_STREAM, Last);
                                    First--;
                                    MemStrLen = 0;
                                    continue;
                                }
                                TempWord[MemStrLen] = CurChar;
                                MemStrLen++;
                                isnl = false;
                            }
                            // A segment that ends without a marker leaves a partly decoded word,
                            // and that word is not checked.
                            if (First >= Last) break;
                            /* check the word found in the segment */
                            int WordLen2 = MemStrLen;
                            if (WordLen2 == 0)
                                continue;
                            // Exact lookups decode only entries whose length plus the two implied
                            // letters equals the searched length.
                            if (!mustMatch)
                                if (CheckWordLen != WordLen2 + 2)
                                    continue;
                            // Rebuilds the full word from the segment's two letters and the
                            // decoded remainder. It is compared as a string, so the searched word
                            // must already be lower case to match.
                            TestWord[0] = (char)DictToLwr[b + 1];
                            TestWord[1] = (char)DictToLwr[c];
                            TestWord[2] = '\0';
                            TestWordStr = new string(TestWord, 0, 2);
                            TestWordStr += TranslateWord(TempWord, WordLen2);
                            WordLen2 += 2;
                            if (CheckWordLen == WordLen2)
                                if (TestWordStr == CheckWord)
                                    return STD_FOUND;
                            // The search relies on entries being sorted by third letter. Once an
                            // entry's third-letter code exceeds the searched one, no later entry
                            // in this stream set can match.
                            if (!mustMatch)
                            {
                                /* check if the segment search should be abandoned.*/
                                if (LwrToDict[TestWordStr[2] - BaseLwrChar] > MemStr[0])
                                    break;
                                continue;
                            }
                            // In alternate mode every decoded entry of the segment is scored
                            // against the word.
                            UpdateAltWordList(CheckWord, TestWordStr, SugWordMatch, CurSegIdx, ref BestMatchCount, ref BestMatchIdx, ForceIdx, foundFirst, foundSecond, 0);
                        }
                    }
                }

                // Exact lookups end after the single segment.
                if (!mustMatch) // No luck
                    return STD_NOT_FOUND;
                // If the second letter is a vowel, the next pass takes the next vowel, wrapping
                // round. Back at the start, the original code is restored and second-letter
                // swapping ends for this first letter.
                if (foundSecond)
                {
                    u++;
                    if (u >= StTotalVowels)
                        u = 0;
                    if (u == SecondLev1Idx)
                    {
                        c = StVowelIdx2[u];
                        foundSecond = false;
                    }
                    else
                    {
                        c = StVowelIdx2[u];
                        continue;
                    }
                }
                if (!foundFirst)
                    break;
                // Next, the first letter moves to the next vowel. For each new first letter the
                // second-letter cycle starts again from the original second letter, and the loop
                // ends when the first letter comes back to its own vowel.
                d++;
                if (d >= StTotalVowels)
                    d = 0;
                if (d == FirstLev1Idx)
                {
                    b = StVowelIdx1[d];
                    foundFirst = false;
                    break;
                }
                b = StVowelIdx1[d];
                if (SecondLev1Idx < StTotalVowels)
                {
                    foundSecond = true;
                    u = SecondLev1Idx;
                    c = StVowelIdx2[u];
                }
            }
            // By this point both vowel flags are false, so only user words sharing the first two
            // letters (or shorter than two letters for the second) are scored.
            if (mustMatch)
                SuggestFromUserDict(CheckWord, SugWordMatch, CurSegIdx, ref BestMatchCount, ref BestMatchIdx, ForceIdx, foundFirst, foundSecond);
            // Moves the best-scoring suggestion to slot 0 so it is offered first.
            if (mustMatch && TotalSugWords > 0)
                if (BestMatchIdx > 0)
                {
                    FirstWord = SugWord[0];
                    SugWord[0] = SugWord[BestMatchIdx];
                    SugWord[BestMatchIdx] = FirstWord;
                }
            // Alternate mode also ends here. The caller learns about suggestions through
            // TotalSugWords, not through the return value.
            return STD_NOT_FOUND;
        }
        // Check against user dictionary word list - be lax about all parameters
        private bool SuggestFromUserDict(string CheckWord, int[] SugWordMatch, int[] LevelIdx,
            ref int BestMatchCount, ref int BestMatchIdx, int MinMatch, bool FirstIsVowel, bool SecondIsVowel)
        {
            // Walks the comma-terminated UserList one entry at a time. The scan stops at the end
            // of the list or if the list begins with a comma.
            int p = 0, start = 0, len = UserList.Length;
            int CheckWordLen = CheckWord.Length;
            int WordLen;
            string AscWord;
            if (CheckWordLen <= 2)
                return true;
            bool AscCaps = StToLower('A') == 'A';
            char CheckWord0 = CheckWord[0];
            char CheckWord1 = CheckWord[1];
            while (start < len && (p = UserList.IndexOf(',', start)) > 0)
            {
                AscWord = UserList.Substring(start, p - start);
                AscWord = StStrLwr(AscWord);
                WordLen = AscWord.Length;
                // User words with the same first two letters are scored, or any words when the
                // vowel flags are set. The favour level 4 lets them outrank equal main-dictionary
                // matches.
                if (WordLen != 0
                    && (FirstIsVowel || char.ToLower(CheckWord0) == char.ToLower(AscWord[0]))
                    && (SecondIsVowel || WordLen < 2 || char.ToLower(CheckWord1) == char.ToLower(AscWord[1])))
                {
                    UpdateAltWordList(CheckWord, AscWord, SugWordMatch, LevelIdx, ref BestMatchCount,
                        ref BestMatchIdx, MinMatch, FirstIsVowel, SecondIsVowel, 4);
                }
                start = p + 1;
            }
            return true;
        }

        private bool UpdateAltWordList(string CheckWord, string AscWord, int[] SugWordMatch, int[] LevelIdx,
            ref int BestMatchCount, ref int BestMatchIdx, int MinMatch, bool FirstIsVowel, bool SecondIsVowel, int FavLevel)
        {
            // Scores AscWord against CheckWord case-insensitively and, if it reaches MinMatch,
            // stores the original-case word in SugWord. BestMatchCount and BestMatchIdx track the
            // highest score seen.
            int CheckWordLen = CheckWord.Length;
            int j, c, k, h, minLen, WordLen;
            string OrigWord = AscWord;
            AscWord = AscWord.ToLower();
            CheckWord = CheckWord.ToLower();
            WordLen = AscWord.Length;
            if (WordLen >= CheckWordLen)
                minLen = CheckWordLen;
            else
                minLen = WordLen;
            // MinMatch is also a minimum length: both words must be at least that long to be
            // scored.
            if (minLen >= MinMatch)
            {
                // Scoring walks both words together from the favour level. An aligned match adds
                // 2, a swapped pair adds 4, and a one-character resync that lands on a match adds
                // 1. Example: "teh" against "the" gives 2 for 't', 4 for "eh"/"he", 6 in total.
                c = FavLevel;
                j = k = 0;
                do
                {
                    if (CheckWord[j] == AscWord[k])
                    {
                        c += 2;
                    }
                    else if (k + 1 < WordLen && CheckWord[j] == AscWord[k + 1] && j + 1 < CheckWordLen && CheckWord[j + 1] == AscWord[k])
                    {
                        c += 4;
                        j++; k++;
                    }
                    else
                    {
                        if (k + 1 < WordLen && CheckWord[j] == AscWord[k + 1])
                            k++;
                        if (j + 1 < CheckWordLen && CheckWord[j + 1] == AscWord[k])
                            j++;
                        if (CheckWord[j] == AscWord[k])
                            c++;
                    }
                    j++; k++;
                } while (j < CheckWordLen && k < WordLen);
                // An exact case-insensitive match always outranks any partial score.
                if (0 == String.Compare(CheckWord, AscWord, true))
                    c = 99999;
                // Longer candidates lose one point per extra character, with a floor of zero. A
                // scored "thee" against "teh" would lose one point.
                if (WordLen > CheckWordLen)
                {
                    c -= (WordLen - CheckWordLen);
                    if (c < 0)
                        c = 0;
                }
                if (c >= MinMatch)
                {
                    // If the list is full, the first slot scoring lower than c is overwritten, not
                    // necessarily the lowest one. If no slot scores lower, the candidate is
                    // dropped.
                    if (TotalSugWords < ST_MAX_SUG_WORDS)
                    {
                        h = TotalSugWords;
                        TotalSugWords++;
                    }
                    else
                    {
                        h = -1;
                        for (k = 0; k < TotalSugWords; k++)
                        {
                            if (SugWordMatch[k] < c)
                            {
                                h = k;
                                break;
                            }
                        }
                    }
                    if (h >= 0)
                    {
                        SugWord[h] = OrigWord;
                        SugWordMatch[h] = c;
                        if (c > BestMatchCount)
                        {
                            BestMatchCount = c;
                            BestMatchIdx = h;
                        }
                    }
                }
            }
            return true;
        }
        //------------------------------------------------------------------------------
        //
        // StResetUserDict -- Change to a different user dictionary
        //
        public bool StResetUserDict(System.String NewName, ref System.String OldName)
        {
            // Always writes the current list to the current file first. Only a different,
            // non-empty name then loads a new list, and a missing file gives an empty list.
            OldName = StUserDict;
            if (NewName == null) NewName = "";
            if (!((NewName == "") || (NewName == StUserDict)))
            {
                if (!UpdateUserDict(StUserDict)) return false;
                StUserDict = NewName;				// Set user dictionary name
                if (!ReadUserDict(StUserDict)) return false;
            }
            else				// Just Update if dictionaries are the same
            {
                if (!UpdateUserDict(StUserDict)) return false;
            }
            return true;
        }

        //
        // StDelUserWord -- Delete user word
        //
        public System.Boolean StDelUserWord(System.String CurWord)
        {
            // Finds the word in the stored "Word," form and removes it together with its comma,
            // then rewrites the user file. Returns false if the word is over 40 characters, not
            // found, or the write fails.
            System.String NewWord;
            System.Int32 WordLen = CurWord.Length;
            System.Int32 position;

            if (WordLen > ST_MAX_WORD_LEN)
                return false;
            NewWord = StStrLwr(CurWord);
            NewWord += ",";
            WordLen++;
            // Raises the first letter (or the second, after a leading apostrophe) the same way
            // ToUserDict stored it.
            if (NewWord[0] == '\'' && False(StFlags & STFLAG_USE_APOSTROPHE))
                NewWord = SetStrChar(NewWord, 1, StToUpper(NewWord[1]));
            else
                NewWord = SetStrChar(NewWord, 0, StToUpper(NewWord[0]));
            if ((position = UserList.IndexOf(NewWord)) < 0) return false;
            UserList = UserList.Remove(position, WordLen);
            if (!UpdateUserDict(StUserDict))
                return false;
            return true;
        }

        //
        // StClearHist -- Clear the history list
        //
        public System.Boolean StClearHist()
        {
            // Empties the session history only. Ignore-all and replace-all choices are forgotten,
            // and the user dictionary is untouched.
            AuxList = "";
            return true;
        }
        //
        // UpdateUserDict - Update the user dictionary to disk
        // 
        private System.Boolean UpdateUserDict(System.String UserDict)
        {
            // Overwrites the file with UserList as one line of UTF-16 text. ReadUserDict later
            // reads just that first line.
            System.IO.StreamWriter sw;
            try
            {
                sw = new StreamWriter(UserDict, false, System.Text.Encoding.Unicode);
            }
            catch
            {
                MessageBox.Show("Can not open the user dictionary file.");
                return false;
            }
            try
            {
                sw.WriteLine(UserList);
            }
            catch
            {
                MessageBox.Show("Error writing the user dictionary file");
                return false;
            }
            sw.Close();
            return true;
        }
        //
        // StSetFlags -- Sets a bit flag to control sub-system features
        //
        public System.Int32 StSetFlags(System.Boolean set, System.Int32 flag)
        {
            // Returns the flag that was passed, not the new StFlags value.
            if (set)
                StFlags |= flag;
            else
                ResetUintFlag(ref StFlags, flag);
            return flag;
        }
        //
        //  StAddVowel -- Add another character - like a tilda to the collection of vowels
        //
        public System.Boolean StAddVowel(System.Char chr)
        {
            // Static, so the character applies to every instance, but only from the next
            // SpellInit, which turns these characters into vowel codes.
            AddVowel[AddVowelCount] = chr;  // AddVowel is static
            AddVowelCount++;                // AddVowelCount is static
            return true;
        }
        //
        //  StGetReplacement -- Get the correct spelling of a misspelled word
        //			--  A correct spelling is offered if the return code for SpellWord()
        //			--  equals ST_REPLACE.  This call returns a string
        //			--  with the text of the proper spelling
        //
        public System.String StGetReplacement()
        {
            // Holds the dialog's or history's replacement from the last SpellWord call, or an
            // empty string.
            return StReplace;
        }
        //
        //  StGetAlternateWordCount -- Get the number of alternate spellings available for
        //			--   misspelled word.  You can then call StGetAlternateWord() to get any 
        //			--  given alternate spelling.
        //
        public System.Int32 StGetAlternateWordCount()
        {
            return TotalSugWords;
        }
        //
        //  StGetAlternateWord - Get any given alternate spelling for a misspelled word.
        //			-- see also StGetAlternateWordCount()  This call returns a string
        //			--  with the text of the nth alternate spelling.
        //
        public System.String StGetAlternateWord(System.Int32 AlternateNumber)
        {
            // A negative number returns the replacement instead of a suggestion. A number past the
            // count returns an empty string.
            if (AlternateNumber < 0)
                return StReplace;
            else if (AlternateNumber < TotalSugWords)
            {
                return SugWord[AlternateNumber];
            }
            return "";
        }
        //
        // LocateDict -- Find the dictionary file and set the main dictionary name without extension
        //
        private bool LocateDict(string locate)
        {
            int i, len;
            System.IO.FileInfo info;
            // Only the given path is tried, relative to the current folder when it is not
            // absolute.
            if (!File.Exists(locate))
                return false;
            MainDict = locate;
            info = new System.IO.FileInfo(MainDict);
            MainDict = info.FullName;
            len = MainDict.Length;
            // Removes the extension only when the last '.' comes after the last backslash.
            // "dict35.d" becomes its full path minus ".d", and a name with no extension is kept
            // whole.
            for (i = len - 1; i >= 0; i--)
                if (MainDict[i] == '.' || MainDict[i] == '\\')
                    break;
            if (i >= 0 && MainDict[i] == '.')
                MainDict = MainDict.Substring(0, i);
            return true;
        }
        //
        // ReadDictRev -- Read and validate the header at the end of the index file
        //
        private bool ReadDictRev(string IndexFileName)
        {
            int headerLen;
            System.IO.BinaryReader rdr = null;
            int nameLen = 16;
            // The trailer sits at the very end of the .I file: a 16-byte name, a revision Int32, a
            // wide-flag Int32 and 100 further bytes, 124 in total.
            headerLen = nameLen + 4 + 4 + 100;
            RevId = 0;
            try
            {
                rdr = new System.IO.BinaryReader(System.IO.File.OpenRead(IndexFileName));
                rdr.BaseStream.Seek(-headerLen, System.IO.SeekOrigin.End);
            }
            catch
            {
                if (rdr != null) rdr.Close();
                MessageBox.Show("Error positioning at the index header", "ReadDictRev");
                return false;
            }
            byte[] nameBytes;
            try
            {
                nameBytes = rdr.ReadBytes(nameLen);
                RevId = rdr.ReadInt32();
                IsWideDict = rdr.ReadInt32() != 0;
            }
            catch
            {
                rdr.Close();
                MessageBox.Show("Error reading the index header", "ReadDictRev");
                return false;
            }
            string name = BytesToString(nameBytes, nameLen);
            // The name bytes, read up to the first NUL, must spell "SpellTime" exactly. A revision
            // above 1 is also refused.
            if (name != "SpellTime")
            {
                rdr.Close();
                MessageBox.Show("Invalid dictionary file", "ReadDictRev");
                return false;
            }
            if (RevId > 1)
            {
                rdr.Close();
                MessageBox.Show("Invalid dictionary file version", "ReadDictRev");
                return false;
            }
            rdr.Close();
            return true;
        }
        //
        // BytesToString -- Convert a NULL terminated byte buffer to a string
        //
        private string BytesToString(byte[] src, int count)
        {
            // Widens each byte to a char and cuts at the first NUL. The extra slot ensures a
            // terminator when the buffer has none.
            char[] chars = new char[count + 1];
            BytesToChars(src, chars, count);
            chars[count] = '\0';
            int i;
            for (i = 0; i < count; i++)
                if (chars[i] == '\0')
                    break;
            return new string(chars, 0, i);
        }
        private bool BytesToChars(byte[] src, char[] dest, int count)
        {
            for (int i = 0; i < count; i++)
                dest[i] = (char)src[i];
            return true;
        }
        //
        // GetFileLength -- Return the length of a file, -1 on error
        //
        private int GetFileLength(string FileName)
        {
            System.IO.FileStream fs;
            int len = -1;
            try
            {
                fs = System.IO.File.OpenRead(FileName);
            }
            catch
            {
                MessageBox.Show("File Access Error.");
                return len;
            }
            // Lengths above int.MaxValue would not fit this cast.
            len = (int)fs.Length;
            fs.Close();
            return len;
        }

        //
        //  StAddVowel -- Add another character - like a tilda to the collection of vowels
        //
        internal static int AddVowelCount = 0;
        /// <summary>
        /// Capacity 256. StAddVowel does not check this bound.
        /// </summary>
        internal static ushort[] AddVowel = new ushort[256];
        //
        // Static eval data for licensing....
        //
        internal static bool eval = true;
        internal static string LicenseKey = "XXXXX-XXXXX-XXXXX";
        internal static int EvalCount = 0;




        //
        // BuildCharMap -- Create two way conversion tables for characters
        //
        private System.Boolean BuildCharMap()
        {
            // Finds the lowest and highest character in each case table. All map arrays are
            // indexed by character minus the base, so their size is the span, not the count.
            BaseUprChar = LastUprChar = UprChar[0];
            BaseLwrChar = LastLwrChar = LwrChar[0];
            System.Int32 i;
            for (i = 1; i < StSize - 1; i++)
            {
                if (UprChar[i] < BaseUprChar)
                    BaseUprChar = UprChar[i];
                if (LwrChar[i] < BaseLwrChar)
                    BaseLwrChar = LwrChar[i];
                if (UprChar[i] > LastUprChar)
                    LastUprChar = UprChar[i];
                if (LwrChar[i] > LastLwrChar)
                    LastLwrChar = LwrChar[i];
            }
            // Writes the two base characters to the console on every load.
            Console.WriteLine("bu: " + BaseUprChar + " bl: " + BaseLwrChar);
            UprToLwr = new ushort[LastUprChar - BaseUprChar + 1];
            LwrToUpr = new ushort[LastLwrChar - BaseLwrChar + 1];
            LwrToDict = new ushort[LastLwrChar - BaseLwrChar + 1];
            for (i = BaseUprChar; i <= LastUprChar; i++)
                UprToLwr[i - BaseUprChar] = 0;
            for (i = BaseLwrChar; i <= LastLwrChar; i++)
            {
                LwrToUpr[i - BaseLwrChar] = 0;
                LwrToDict[i - BaseLwrChar] = 0;
            }
            DictToLwr = new ushort[StSize + 1];
            for (i = 0; i <= StSize; i++)
                DictToLwr[i] = 0;
            // Example: table entry i = 0 gives its lower-case character code 1 in LwrToDict, and
            // DictToLwr[1] gives that character back.
            for (i = 0; i < StSize - 1; i++)
            {
                ushort u = UprChar[i];
                ushort l = LwrChar[i];
                UprToLwr[u - BaseUprChar] = l;
                LwrToUpr[l - BaseLwrChar] = u;
                LwrToDict[l - BaseLwrChar] = (byte)(i + 1);
                DictToLwr[i + 1] = l;
            }
            return true;
        }
        //
        // ReadUserDict - Read in the user dictionary from disk (if one exists)
        //
        private System.Boolean ReadUserDict(System.String UserDict)
        {
            System.IO.StreamReader sr;
            // Cleared first, so a missing file means an empty list and true, not an error.
            UserList = "";
            if (!File.Exists(UserDict))
                return true;
            try
            {
                sr = File.OpenText(UserDict);
            }
            catch
            {
                MessageBox.Show("Can not open the user dictionary dictionary file.");
                return false;
            }
            try
            {
                // ReadLine returns null for an empty file, which is stored as an empty list.
                // File.OpenText detects the byte-order mark that UpdateUserDict's UTF-16 writer
                // puts out.
                UserList = sr.ReadLine();
                if (UserList == null)
                    UserList = "";
            }
            catch
            {
                MessageBox.Show("Error reading the user dictionary file");
                return false;
            }
            sr.Close();
            return true;
        }
        //
        // FarByteIndex - Return a position within a buffer (str) of a character (chr)
        //
        private System.Int32 FarByteIndex(ushort[] str, System.Int32 BegIdx, System.UInt16 chr, System.Int32 SearchLen)
        {
            int i;
            // Returns SearchLen when the value is not found, which makes SpellDict's scan loop
            // end.
            for (i = BegIdx; i < SearchLen; i++)
                if (str[i] == chr)
                    break;
            return i;
        }
        //
        // TranslateWord -- Read InSize ushorts and output MainLetters and SecondChars
        //
        private System.String TranslateWord(ushort[] CurWord, System.Int32 CurWordLen)
        {
            // Turns segment codes back into lower-case text. Plain codes map directly, and level
            // codes first drop their level.
            System.Int32 i, j, k;
            System.UInt32 J, K;
            System.Char outChar;
            System.Char[] OutWord = new char[41];
            j = 0;
            for (i = 0; i < CurWordLen; i++)
            {
                J = CurWord[i];
                if (J <= StSize)
                {
                    outChar = (System.Char)DictToLwr[J];
                    OutWord[j] = outChar;
                    // The output index stops growing at 40, so longer input keeps overwriting the
                    // last slot instead of overflowing.
                    if (j < ST_MAX_WORD_LEN) j++;
                }
                else
                {
                    // Example with StSize 55: J = 60 gives k = 59/55 = 1 and K = 60-55 = 5, so
                    // code 5's character is output.
                    k = (System.Int32)((J - 1) / StSize);
                    K = (System.UInt32)(J - k * StSize);
                    OutWord[j] = (char)DictToLwr[K];
                    if (j < ST_MAX_WORD_LEN) j++;
                }
            }
            OutWord[j] = '\0';
            return new System.String(OutWord, 0, j);
        }

        //
        // SpellConvert - Convert CurWord to have the same case attributes as MaskWord
        //
        private System.String SpellConvert(System.String CurWord, System.String MaskWord)
        {
            System.Char chr = ' ';
            bool AllLower;
            // True when the table gives 'A' no lower-case form. Case is then copied with Char
            // methods instead of the dictionary tables.
            bool FirstUpper = StToLower('A') == 'A';
            if (FirstUpper && String.Compare(CurWord, MaskWord, true) == 0)
                return CurWord;
            System.Int32 CurWordLen = CurWord.Length;
            System.Int32 i, MaskWordLen = MaskWord.Length;
            // Despite its name, AllLower ends true when the mask has no lower-case letter, that
            // is, when it is all caps.
            AllLower = true;
            for (i = 0; i < MaskWordLen; i++)
            {
                chr = MaskWord[i];
                if (chr == '\'' && !True(StFlags & STFLAG_USE_APOSTROPHE))
                    continue;
                if (StIsLower(chr))
                {
                    AllLower = false;
                    break;
                }
            }
            // Copies case position by position. Characters past the mask's end are raised only for
            // an all-caps mask.
            for (i = 0; i < CurWordLen; i++)
            {
                if (CurWord[i] == '\'' && False(StFlags & STFLAG_USE_APOSTROPHE))
                    continue;
                if (i < MaskWordLen) chr = MaskWord[i];
                if (i >= MaskWordLen || (chr == '\'' && !True(StFlags & STFLAG_USE_APOSTROPHE)))
                {
                    if (AllLower)
                        CurWord = SetStrChar(CurWord, i, StToUpper(CurWord[i]));
                }
                else if (FirstUpper)
                {
                    if (Char.IsUpper(chr) && !Char.IsUpper(CurWord[i]))
                        CurWord = SetStrChar(CurWord, i, Char.ToUpper(CurWord[i]));
                }
                else if (StIsUpper(chr) && StToLower(chr) != 0 && StToLower(chr) != chr)
                    CurWord = SetStrChar(CurWord, i, StToUpper(CurWord[i]));
            }
            // Puts back a possessive that SpellWord stripped. Example: a mask of "TEH'S" and a
            // suggestion of "the" give "THE'S" when the table maps these letters.
            if (False(StFlags & STFLAG_USE_APOSTROPHE) && MaskWordLen >= 2 && (MaskWord[MaskWordLen - 1] == 's' || MaskWord[MaskWordLen - 1] == 'S') && MaskWord[MaskWordLen - 2] == '\'')
            {
                CurWord = CurWord + "'";
                if (AllLower)
                    CurWord = CurWord + "S";
                else
                    CurWord = CurWord + "s";
            }
            else if (False(StFlags & STFLAG_USE_APOSTROPHE) && MaskWordLen > 1 && MaskWord[MaskWordLen - 1] == '\'')
            {
                CurWord = CurWord + "'";
            }
            return CurWord;
        }
        //
        // ToUserDict - Put the spell corrected word in to the user dictionary
        // 
        public System.Boolean ToUserDict(System.String CurWord)
        {
            // Appends in memory only. The word is expected already lowered, and its first letter
            // is raised to match the stored form.
            System.String s = CurWord + ",";
            if (s[0] == '\'' && !True(StFlags & STFLAG_USE_APOSTROPHE))
                s = SetStrChar(s, 1, StToUpper(s[1]));
            else
                s = SetStrChar(s, 0, StToUpper(s[0]));
            UserList += s;
            return true;
        }
        //
        // ToSpellHist - Put the spell corrected word in to the dictionary history 
        //
        public System.Boolean ToSpellHist(System.String CurWord, System.Char flag, System.String ReplaceWord)
        {
            // The '[' ends the word, so a lookup for "Word[" cannot match a longer word that
            // begins with it. An 'R' flag adds the replacement before the comma.
            System.String s = CurWord + "[";
            if (flag == 'R')
                s += ReplaceWord;
            s += ",";
            if (s[0] == '\'' && !True(StFlags & STFLAG_USE_APOSTROPHE))
                s = SetStrChar(s, 1, StToUpper(s[1]));
            else
                s = SetStrChar(s, 0, StToUpper(s[0]));
            AuxList += s;
            return true;
        }
        //
        //  CheckOtherList -- See if CurWord is in the other list
        //
        private System.Boolean CheckOtherList(System.String CurWord, System.Int32 WordLen)
        {
            System.String s;
            System.Int32 w;
            // One- and two-letter words are searched in the small-word list with commas on both
            // sides.
            if (WordLen <= 2)
            {
                s = "," + CurWord + ",";
                if (SmallWordList.IndexOf(s) >= 0)
                    return true;
            }
            s = CurWord + ",";
            if (s[0] == '\'' && (StFlags & STFLAG_USE_APOSTROPHE) == 0)
                s = SetStrChar(s, 1, StToUpper(s[1]));
            else
                s = SetStrChar(s, 0, StToUpper(s[0]));
            if ((w = UserList.IndexOf(s)) >= 0)
            {
                // The match must begin the list or follow a comma, so a stored "Ab," is not taken
                // as a match inside "Cab,".
                if (w == 0 || UserList[w - 1] == ',')
                    return true;
            }
            return false;
        }
        //
        //  CheckSpellHist -- See if CurWord is spelled wrong first in session
        //
        private System.Boolean CheckSpellHist(System.String CurWord, System.Int32 WordLen)
        {
            System.String s = CurWord + "[";
            // The length now includes the '[', so the replacement is read from just after it up to
            // the next comma.
            WordLen++;
            if (s[0] == '\'' && !True(StFlags & STFLAG_USE_APOSTROPHE))
                s = SetStrChar(s, 1, StToUpper(s[1]));
            else
                s = SetStrChar(s, 0, StToUpper(s[0]));
            System.Int32 cp;
            if ((cp = AuxList.IndexOf(s)) < 0) return false;
            System.Int32 blen = 0;
            while (AuxList[cp + WordLen + blen] != ',')
                blen++;
            StReplace = AuxList.Substring(cp + WordLen, blen);
            if (blen != 0)
                StResult |= ST_REPLACE;
            return true;
        }
        //
        //  SetStrChar -- Set a particular character in a string
        //
        private System.String SetStrChar(System.String str, System.Int32 idx, System.UInt16 NewChar)
        {
            // An index past the end leaves the string as it is. This covers the one-character
            // strings raised by the callers.
            if (idx >= str.Length)
                return str;
            System.Text.StringBuilder strb = new System.Text.StringBuilder(str);
            strb[idx] = (char)NewChar;
            return strb.ToString();
        }
        //
        // StStrLwr -- Convert a string to lower case
        //
        public System.String StStrLwr(System.String str)
        {
            System.Text.StringBuilder strb = new System.Text.StringBuilder(str);
            System.Int32 i, StrLen = str.Length;
            for (i = 0; i < StrLen; i++)
            {
                System.UInt16 inChar = str[i];
                // Characters outside the upper-case span, or with no mapping, are kept as they
                // are.
                if (inChar >= BaseUprChar && inChar <= LastUprChar)
                    if (UprToLwr[inChar - BaseUprChar] != 0)
                        strb[i] = (char)UprToLwr[inChar - BaseUprChar];
            }
            return strb.ToString();
        }
        //
        // StToUpper -- Wrapper conversion function for upper case
        //
        private System.UInt16 StToUpper(System.UInt16 InChar)
        {
            // Characters outside the table, such as punctuation, are returned unchanged.
            if (InChar < BaseLwrChar || InChar > LastLwrChar)
                return InChar;			// Done so +/'- will be skipped correctly
            if (LwrToUpr[InChar - BaseLwrChar] != 0)
                return LwrToUpr[InChar - BaseLwrChar];
            else
                return InChar;
        }
        //
        // StToLower -- Wrapper conversion function for lower case
        //
        private System.UInt16 StToLower(System.UInt16 InChar)
        {
            if (InChar < BaseUprChar || InChar > LastUprChar)
                return InChar;			// Done so +/'- will be skipped correctly
            if (UprToLwr[InChar - BaseUprChar] != 0)
                return UprToLwr[InChar - BaseUprChar];
            else
                return InChar;
        }
        //
        // StIsUpper -- Wrapper conversion function for valid Upper case characters
        //
        private System.Boolean StIsUpper(System.UInt16 InChar)
        {
            // A character counts as upper case only if the table gives it a non-zero lower-case
            // partner. StIsLower uses the matching rule in the other direction.
            return ((InChar >= BaseUprChar) && (InChar <= LastUprChar) && (UprToLwr[InChar - BaseUprChar] != 0));
        }
        //
        // StIsLower -- Wrapper conversion function for valid Lower case characters
        //
        private System.Boolean StIsLower(System.UInt16 InChar)
        {
            return ((InChar >= BaseLwrChar) && (InChar <= LastLwrChar) && (LwrToUpr[InChar - BaseLwrChar] != 0));
        }

        //
        // ReplaceWord - Take a text string and replace all strings CurWord with count of
        //				 characters in NewWord with NewWord
        //
        private System.String ReplaceWord(System.String line, System.String CurWord, System.Int32 WordIndex, ref System.Int32 LineIndex, ref System.Int32 LineLen, System.String NewWord)
        {
            System.Int32 WordLen = CurWord.Length;
            System.Int32 NewWordLen = NewWord.Length;
            // Cuts out exactly CurWord's length at WordIndex, whatever the text there, and inserts
            // NewWord.
            System.String NewLine = line.Substring(0, WordIndex) + NewWord + line.Substring(WordIndex + WordLen);
            if (WordLen != NewWordLen)
            {
                // Example: replacing a 4-letter word with a 5-letter one gives delta 1, so the
                // line length and the resume index both grow by one.
                System.Int32 delta = NewWordLen - WordLen;
                LineLen += delta;
                LineIndex += delta;
            }
            return NewLine;
        }
        //
        //
        //

        internal static bool CheckEval(bool KeyProvided, string key)
        {
            string EvalFile;
            StreamReader s;

            // Once unlocked, eval stays false for every instance in the process, and later checks
            // return true at once.
            if (!eval) return true;
            if (KeyProvided == false)
            {
                // Without a supplied key, the key is read from a fixed file path if that file
                // exists. It is shortened to the stored key's length before the comparison.
                EvalFile = @"k:\stn\key.txt";
                if (File.Exists(EvalFile))
                {
                    s = null;
                    if ((s = new StreamReader(EvalFile)) != null)
                    {
                        key = s.ReadToEnd();
                        s.Close();
                        if (key.Length > LicenseKey.Length) key = key.Substring(0, LicenseKey.Length);
                        key = new string('2', 1) + key.Substring(1);
                    }
                }
            }
            // Shorter keys are rejected before the substring comparisons, which need the full
            // length. The slices at 0-3, 5-9 and 11-15 are compared with the stored key.
            if (key.Length < LicenseKey.Length) return false;
            if (key.Substring(0, 4) != LicenseKey.Substring(0, 4)) return false;
            if (key.Substring(5, 5) != LicenseKey.Substring(5, 5)) return false;
            if (key.Substring(11, 5) != LicenseKey.Substring(11, 5)) return false;
            eval = false;
            return true;
        }

        /// <summary>
        /// Set the license key directly instead of using the key.txt file
        /// </summary>
        /// <param name="key">The license key emailed when the product was purchased.</param>
        /// <returns>Returns true if the key is valid</returns>
        public static bool StSetLicenseKey(string key)
        {
            // Updates the shared eval state and then reports success from it. An invalid key also
            // shows a message box.
            CalvoTia.ST.SpellTime.CheckEval(true, key);
            if (eval)
                System.Windows.Forms.MessageBox.Show("Invalid Product License Key!");
            return !eval;
        }

        internal bool DrawEval(bool ShortSession)
        {
            string s;
            if (!eval) return true;
            // Counts calls while unlicensed. The prompt appears on the 20th interactive call or
            // the 1000th quiet call, and the counter then starts again.
            EvalCount++;
            if (ShortSession && EvalCount < 20) return true;
            if (!ShortSession && EvalCount < 1000) return true;
            EvalCount = 0;
            s = "";
            s += "License key not set! This product is now running in the demo mode.\n\n";
            s += "Please visit our web site: www.calvotia.com to purchase the product.\n";
            s += "\n";
            s += "If you have already purchased a license for this product, please set the license \n";
            s += "using the StSetLicenseKey method.  Your license key is available in a \n";
            s += "distribution file called key.txt.";
            s += "\n";
            s += "\n";
            s += "\n";
            s += "Thank you.";
            MessageBox.Show(s, "Evaluation Session Expired!", MessageBoxButtons.OK);
            return false;
        }
        /// <summary>
        /// These turn a masked bit test into a bool, for example True(StFlags &amp; STFLAG_BEEP).
        /// </summary>
        private bool True(int val) { return val != 0; }
        private bool False(int val) { return val == 0; }

        public bool OurPrintf(params object[] msg)
        {
            // Joins the arguments with single spaces and writes "null object" for nulls. This one
            // goes to the debug window or a message box.
            string line = "";
            foreach (object item in msg)
            {
                if (line.Length > 0) line += " ";
                if (item != null)
                    line += item.ToString();
                else
                    line += "null object";
            }
            return OurPrintf(line, false);
        }

        public bool LogPrintf(params object[] msg)
        {
            // Same joining as OurPrintf, but the line is appended to the log file.
            string line = "";
            foreach (object item in msg)
            {
                if (line.Length > 0) line += " ";
                if (item != null)
                    line += item.ToString();
                else
                    line += "null object";
            }
            return OurPrintf(line, true);
        }
        public static bool StcPrintf(params object[] msg)
        {
            string line = "";
            foreach (object item in msg)
            {
                if (line.Length > 0) line += " ";
                if (item != null)
                    line += item.ToString();
                else
                    line += "null object";
            }
            return OurPrintf(line, false);
        }
        /// <summary>
        /// P/Invoke declarations from user32 used by OurPrintf to find a debug window and append
        /// text to its edit control.
        /// </summary>
        internal class Win32
        {
            /// <summary>
            /// Standard Win32 codes: the first-child command for GetWindow, and the edit messages
            /// that select text, scroll to the caret and replace the selection.
            /// </summary>
            internal const Int32 GW_CHILD = 5;
            internal const Int32 EM_SETSEL = 0xb1;
            internal const Int32 EM_SCROLLCARET = 0xb7;
            internal const Int32 EM_REPLACESEL = 0xc2;

            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindow",
             CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            internal static extern IntPtr GetWindow(IntPtr hWnd, Int32 cmd);

            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage",
             CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            internal static extern bool SendMessage(IntPtr hWnd,
                [System.Runtime.InteropServices.MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// This overload marshals the text as a Unicode string for EM_REPLACESEL.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage",
             CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            internal static extern bool SendMessage(IntPtr hWnd,
                [System.Runtime.InteropServices.MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, string lParam);

            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow",
             CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            internal static extern IntPtr FindWindow(string ClsName, string WinName);
        }
        //------------------------------------------------------------------------------------
        // OurPrintf(object msg)
        //
        //  We no longer use the OutputDebugString Win32 API function since it interferes with 
        //  multi-threaded modules.
        //
        //  Output goes to the log file when LogIt is set, otherwise to the DBWin debug
        //  window when it is open, or to a message box when it is not.

        private static unsafe bool OurPrintf(System.Object msg, bool LogIt)
        {
            System.IntPtr hWnd;
            const string LogFile = @"c:\temp\ter.log";
            string str;
            // A null msg would make this call throw, though the public wrappers always pass a
            // string.
            str = msg.ToString();
            if (LogIt)
            {
                System.IO.StreamWriter sw = null;
                try
                {
                    // Appends ASCII text to a fixed log path, one timestamped line per message.
                    // Failing to open it returns false and nothing is written.
                    sw = new System.IO.StreamWriter(LogFile, true, System.Text.Encoding.ASCII);
                }
                catch (Exception)
                {
                    return false;
                }
                sw.Write(System.DateTime.Now.ToString());
                sw.Write(" --> ");
                sw.WriteLine(str);
                sw.Close();
            }
            else
            {
                // With no window of that class open, the text is shown in a message box instead.
                // If the window has no child control, the text is dropped.
                if (IntPtr.Zero == (hWnd = Win32.FindWindow("DBWin", null)))
                {
                    MessageBox.Show(str, "", MessageBoxButtons.OK);
                    return true;
                }
                if (IntPtr.Zero == (hWnd = Win32.GetWindow(hWnd, Win32.GW_CHILD)))
                {
                    return true;
                }
                bool needCrlf = false;
                int Max = str.Length;
                int i = 0;
                for (; i < Max; i++)
                {
                    if (str[i] < ' ')
                    {
                        break;
                    }
                }
                if (i < 32)
                {
                    needCrlf = true;
                }
                if (!needCrlf)
                {
                    str += "\r\n";
                }
                // Selecting at 0x7fff puts the caret at the end of the control's text, so the
                // replace-selection call appends. Each message ends with a CRLF, sent with the
                // text or as a separate append.
                Win32.SendMessage(hWnd, Win32.EM_SETSEL, (IntPtr)0x7fff, (IntPtr)0x7fff);
                Win32.SendMessage(hWnd, Win32.EM_REPLACESEL, (IntPtr)0, str);
                Win32.SendMessage(hWnd, Win32.EM_SCROLLCARET, (IntPtr)0, IntPtr.Zero);
                if (needCrlf)
                {
                    str = "\r\n";
                    Win32.SendMessage(hWnd, Win32.EM_SETSEL, (IntPtr)0x7fff, (IntPtr)0x7fff);
                    Win32.SendMessage(hWnd, Win32.EM_REPLACESEL, (IntPtr)0, str);
                    Win32.SendMessage(hWnd, Win32.EM_SCROLLCARET, (IntPtr)0, IntPtr.Zero);
                }
            }
            return true;
        }

        private int ResetUintFlag(ref int flags, int flag)
        {
            // Clears the given bits in place and returns the new value.
            return flags = flags & ~flag;
        }
    }
}
