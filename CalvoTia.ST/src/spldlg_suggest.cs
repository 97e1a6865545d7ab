/*
 * Shows a modal spelling dialog for one word that the dictionary did not contain, lists its
 * suggested replacements, and reports the user's choice back into a shared SpellTime object. On
 * load, the dialog restores its remembered screen position, picks the interface language from the
 * flag bits in StFlags, and fills the list from SugWord. Each button handler ORs one or more
 * result bits into StResult, and the Change handlers also store the replacement text in StReplace.
 * Setting DialogResult to OK or Cancel then closes the dialog. Moving the dialog writes its
 * position back to DlgX and DlgY so that later dialogs reopen in the same place.
 */
namespace CalvoTia.ST
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// The form holds no spelling logic of its own, and every input and output passes through the
    /// SpellTime instance given to the constructor.
    /// </summary>
    class spldlg_suggest : Form
    {
        private Button Cancel;
        private ComboBox Box;
        private Label LabelSuggestion;
        private Label Label1;
        private Label Label2;
        private Button IgnoreAll;
        private Button ChangeAll;
        private Button Add;
        private Button Ignore;
        private Button Change;
        private Container components = null;
        /// <summary>
        /// Read for CurInputWord, SugWord, TotalSugWords, StFlags and position, and written for
        /// StResult, StReplace, DlgX and DlgY.
        /// </summary>
        private SpellTime spellTime;
        private bool spanish;

        /// <summary>
        /// The parent is stored before the controls are built, because the Load and button handlers
        /// depend on it.
        /// </summary>
        public spldlg_suggest(SpellTime parent)
        {
            spellTime = parent;
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Simple drop-down style keeps the list always visible above an editable text field,
        /// so the user can type a replacement that is not among the suggestions. Because Cancel is
        /// the form's CancelButton, pressing Escape runs Cancel_Click and sets ST_EXIT.
        /// </summary>
        private void InitializeComponent()
        {
            this.Cancel = new Button();
            this.Box = new ComboBox();
            this.LabelSuggestion = new Label();
            this.Label1 = new Label();
            this.Label2 = new Label();
            this.IgnoreAll = new Button();
            this.ChangeAll = new Button();
            this.Add = new Button();
            this.Ignore = new Button();
            this.Change = new Button();
            this.SuspendLayout();
            this.Cancel.DialogResult = DialogResult.Cancel;
            this.Cancel.Location = new Point(304, 128);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new Size(80, 24);
            this.Cancel.TabIndex = 5;
            this.Cancel.Text = "Cancel";
            this.Cancel.Click += new EventHandler(this.Cancel_Click);
            this.Box.DropDownStyle = ComboBoxStyle.Simple;
            this.Box.Location = new Point(8, 24);
            this.Box.Name = "Box";
            this.Box.Size = new Size(120, 136);
            this.Box.TabIndex = 6;
            this.Box.DoubleClick += new EventHandler(this.Box_DoubleClick);
            this.LabelSuggestion.Location = new Point(8, 8);
            this.LabelSuggestion.Name = "LabelSuggestion";
            this.LabelSuggestion.Size = new Size(112, 16);
            this.LabelSuggestion.TabIndex = 7;
            this.LabelSuggestion.Text = "Suggestions:";
            this.Label1.Location = new Point(144, 8);
            this.Label1.Name = "Label1";
            this.Label1.Size = new Size(216, 16);
            this.Label1.TabIndex = 8;
            this.Label1.Text = "label1";
            this.Label2.Location = new Point(144, 24);
            this.Label2.Name = "Label2";
            this.Label2.Size = new Size(316, 16);
            this.Label2.TabIndex = 9;
            this.Label2.Text = "label2";
            this.IgnoreAll.Location = new Point(144, 64);
            this.IgnoreAll.Name = "IgnoreAll";
            this.IgnoreAll.Size = new Size(152, 24);
            this.IgnoreAll.TabIndex = 10;
            this.IgnoreAll.Text = "Ignore All";
            this.IgnoreAll.Click += new EventHandler(this.IgnoreAll_Click);
            this.ChangeAll.Location = new Point(144, 96);
            this.ChangeAll.Name = "ChangeAll";
            this.ChangeAll.Size = new Size(152, 24);
            this.ChangeAll.TabIndex = 11;
            this.ChangeAll.Text = "Change All";
            this.ChangeAll.Click += new EventHandler(this.ChangeAll_Click);
            this.Add.Location = new Point(144, 128);
            this.Add.Name = "Add";
            this.Add.Size = new Size(152, 24);
            this.Add.TabIndex = 12;
            this.Add.Text = "Add to User Dictionary";
            this.Add.Click += new EventHandler(this.Add_Click);
            this.Ignore.Location = new Point(304, 64);
            this.Ignore.Name = "Ignore";
            this.Ignore.Size = new Size(80, 24);
            this.Ignore.TabIndex = 13;
            this.Ignore.Text = "Ignore";
            this.Ignore.Click += new EventHandler(this.Ignore_Click);
            this.Change.Location = new Point(304, 96);
            this.Change.Name = "Change";
            this.Change.Size = new Size(80, 24);
            this.Change.TabIndex = 14;
            this.Change.Text = "Change";
            this.Change.Click += new EventHandler(this.Change_Click);
            this.AutoScaleBaseSize = new Size(5, 13);
            this.CancelButton = this.Cancel;
            this.ClientSize = new Size(392, 165);
            this.Controls.Add(this.Change);
            this.Controls.Add(this.Ignore);
            this.Controls.Add(this.Add);
            this.Controls.Add(this.ChangeAll);
            this.Controls.Add(this.IgnoreAll);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.LabelSuggestion);
            this.Controls.Add(this.Box);
            this.Controls.Add(this.Cancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "spldlg_suggest";
            this.Text = "Spelling";
            this.Activated += new EventHandler(this.spldlg_suggest_Activated);
            this.Load += new EventHandler(this.spldlg_suggest_Load);
            this.Move += new EventHandler(this.spldlg_suggest_Move);
            this.ResumeLayout(false);
        }

        private void spldlg_suggest_Load(object sender, EventArgs ev)
        {
            int iWord;

            // A DlgX of -1 means no position has been stored yet, so the first dialog records its
            // default position and later ones reuse the last stored position.
            if (spellTime.DlgX == -1)
            {
                spellTime.DlgX = this.Left;
                spellTime.DlgY = this.Top;
            }
            else this.Location = new Point(spellTime.DlgX, spellTime.DlgY);

            // The Spanish flag is tested before the Dutch, German and French flags, so it wins when
            // more than one language flag is set. The Spanish branch leaves the title in English.
            this.spanish = (spellTime.StFlags & SpellTime.STFLAG_SPANISH_DLG) != 0;

            if (spanish)
            {
                this.Label1.Text = "Corrección para -->  " + spellTime.CurInputWord;
                this.Label2.Text = "no se encontró en el diccionario.";
                this.Ignore.Text = "Ignorar";
                this.IgnoreAll.Text = "Ignorar todos";
                this.Change.Text = "Cambiar";
                this.ChangeAll.Text = "Cambiar todos";
                this.Add.Text = "Agregar a diccionario de usuario";
                this.Cancel.Text = "Salir";
            }
            else
            {
                if ((spellTime.StFlags & SpellTime.STFLAG_DUTCH_DLG) != 0)
                {
                    this.Text = "Spellingscontrole";
                    this.LabelSuggestion.Text = "&Suggesties:";
                    this.Label1.Text = "Het woord '" + spellTime.CurInputWord + "'";
                    this.Label2.Text = "komt niet voor in de woordenlijst";
                    this.Ignore.Text = "&Doorgaan";
                    this.IgnoreAll.Text = "&Alles negeren";
                    this.Change.Text = "&Wijzigen";
                    this.ChangeAll.Text = "All&es wijzigen";
                    this.Add.Text = "&Toevoegen";
                    this.Cancel.Text = "Annuleren";
                }
                else
                {
                    if ((spellTime.StFlags & SpellTime.STFLAG_GERMAN_DLG) != 0)
                    {
                        this.Text = "Rechtschreibung";
                        this.LabelSuggestion.Text = "Vor&schläge:";
                        this.Label1.Text = "Das Wort '" + spellTime.CurInputWord + "'";
                        this.Label2.Text = "komt nicht vor im Wörterbuch";
                        this.Ignore.Text = "Ig&norieren";
                        this.IgnoreAll.Text = "Ni&e ändern";
                        this.Change.Text = "&Ändern";
                        this.ChangeAll.Text = "&Immer ändern";
                        this.Add.Text = "&Hinzufügen";
                        this.Cancel.Text = "Abbrechen";
                    }
                    else
                    {
                        if ((spellTime.StFlags & SpellTime.STFLAG_FRENCH_DLG) != 0)
                        {
                            this.Text = "Orthographe";
                            this.LabelSuggestion.Text = "S&uggestions :";
                            this.Label1.Text = "Le '" + spellTime.CurInputWord + "'";
                            this.Label2.Text = "de mot ; n'a pas été trouvé dans le dictionnaire";
                            this.Ignore.Text = "&Ignorer";
                            this.IgnoreAll.Text = "Ignor&er toujours";
                            this.Change.Text = "&Modifier";
                            this.ChangeAll.Text = "Rem&placer tot";
                            this.Add.Text = "A&jouter";
                            this.Cancel.Text = "Annelur";
                        }
                        else
                        {
                            this.Label1.Text = "The word '" + spellTime.CurInputWord + "'";
                            this.Label2.Text = "was not found in the dictionary.";
                        }
                    }
                }
            }

            // Suggestions are added in SugWord order for indices 0 to TotalSugWords - 1, so index
            // 0 is the first suggestion.
            for (iWord = 0; iWord < spellTime.TotalSugWords; ++iWord)
                this.Box.Items.Add(spellTime.SugWord[iWord]);
        }

        /// <summary>
        /// Selecting index 0 copies the first suggestion into the text field, so Change works at
        /// once. With no suggestions, focus moves to Ignore All instead.
        /// </summary>
        private void spldlg_suggest_Activated(object sender, EventArgs ev)
        {
            if (spellTime.TotalSugWords > 0)
            {
                this.Box.SelectedIndex = 0;
                this.Box.Focus();
            }
            else this.IgnoreAll.Focus();
        }

        /// <summary>
        /// Stores the position only while the form is visible, keeping DlgX and DlgY current for
        /// the next dialog.
        /// </summary>
        private void spldlg_suggest_Move(object sender, EventArgs ev)
        {
            if (this.Visible)
            {
                spellTime.DlgX = this.Left;
                spellTime.DlgY = this.Top;
            }
        }

        /// <summary>
        /// StResult is ORed rather than assigned, so these bits accumulate with whatever the object
        /// already held. Assigning OK closes the modal dialog.
        /// </summary>
        private void IgnoreAll_Click(object sender, EventArgs ev)
        {
            this.DialogResult = DialogResult.None;
            spellTime.StResult |= SpellTime.ST_IGNORE;
            spellTime.StResult |= SpellTime.ST_ALL;
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Does the same work as Change and then adds ST_ALL.
        /// </summary>
        private void ChangeAll_Click(object sender, EventArgs ev)
        {
            Change_Click(sender, ev);
            // Change_Click sets OK only when the replacement text is non-empty, so an empty box
            // leaves the dialog open and ST_ALL is never added on its own.
            if (DialogResult == DialogResult.OK)
                spellTime.StResult |= SpellTime.ST_ALL;
        }

        /// <summary>
        /// For example, with suggestions "cat" and "cut", choosing "cat" unchanged sets ST_REPLACE,
        /// while editing the field to "cart" makes the text differ from SelectedItem and sets
        /// ST_INPUT. An empty field returns early with DialogResult still None, so the dialog stays
        /// open and no bit is set.
        /// </summary>
        private void Change_Click(object sender, EventArgs ev)
        {
            this.DialogResult = DialogResult.None;
            spellTime.StReplace = this.Box.Text;
            if (spellTime.StReplace.Length == 0)
                return;
            // ST_INPUT marks text the user typed or edited, or any text when there are no
            // suggestions; ST_REPLACE marks a suggestion taken exactly as listed.
            if (spellTime.TotalSugWords == 0 || spellTime.StReplace != (string) this.Box.SelectedItem)
                spellTime.StResult |= SpellTime.ST_INPUT;
            else spellTime.StResult |= SpellTime.ST_REPLACE;

            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Sets only ST_ADD and leaves StReplace untouched.
        /// </summary>
        private void Add_Click(object sender, EventArgs ev)
        {
            this.DialogResult = DialogResult.None;
            spellTime.StResult |= SpellTime.ST_ADD;
            this.DialogResult = DialogResult.OK;
        }

        private void Ignore_Click(object sender, EventArgs ev)
        {
            this.DialogResult = DialogResult.None;
            spellTime.StResult |= SpellTime.ST_IGNORE;
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Sets ST_EXIT in addition to the Cancel result that the button itself carries.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs ev)
        {
            spellTime.StResult |= SpellTime.ST_EXIT;
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// A double-click on the list behaves like Change All with the current text, so it also
        /// does nothing when the field is empty.
        /// </summary>
        private void Box_DoubleClick(object sender, EventArgs ev)
        {
            ChangeAll_Click(sender, ev);
        }
    }
}
