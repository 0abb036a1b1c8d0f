/*
 * Colours the text of a RichTextBox line by line and draws a margin of line numbers, breakpoints
 * and an active-line mark beside it. MiShell_Colorize sorts a directive list once into per-letter
 * buckets. It then scans each line with a small state machine that finds comments, quoted strings,
 * $ directives or labels, and @ variables, and colours each found range through the box's
 * selection using the current palette. Changing the palette recolours the whole box.
 * MiShell_Marges puts three tall labels in the first panel of a SplitContainer and scrolls them by
 * moving their Top. It toggles per-line breakpoints on clicks after asking the shell through a
 * callback, then repaints only the touched square.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace DaldeTia
{
    namespace MiShell_2020
    {
        /// <summary>
        /// Holds the palettes, the sorted directive index and the RichTextBox being coloured. The
        /// constructor builds the index and applies the first palette's back and fore colours; Run
        /// or Palette_Setting then drive the range colouring.
        /// </summary>
        public class MiShell_Colorize
        {
            /// <summary>
            /// Nine colours for one palette, one per role constant, from __BACK__ (0) to
            /// __VARIABLE__ (8) in the enclosing class.
            /// </summary>
            public struct Gamme
            {
                /// <summary>
                /// Role colours as ARGB ints, filled by Init. Several slots copy earlier ones, so
                /// the order of assignments inside each case matters.
                /// </summary>
                public int[] Elt;
                /// <summary>
                /// Named colours are read once so Init can copy them. A struct constructor must
                /// assign every field before calling an instance method such as Init, so these and
                /// Elt are set first.
                /// </summary>
                private int __BLACK__;
                private int __WHITE__;
                private int __ORANGE__;
                private int __YELLOW__;
                private int __LIGHTGREEN__;
                private int __CYAN__;
                private int __RED__;
                private int __DARKORANGE__;
                private int __KHAKI__;
                private int __PALEGREEN__;
                private int __BROWN__;
                private int __BLUE__;
                private int __MAGENTA__;
                private int __DARKGREEN__;
                public Gamme(int thePalette_)
                {
                    __BLACK__ = Color.Black.ToArgb();
                    __WHITE__ = Color.White.ToArgb();
                    __ORANGE__ = Color.Orange.ToArgb();
                    __YELLOW__ = Color.Yellow.ToArgb();
                    __LIGHTGREEN__ = Color.LightGreen.ToArgb();
                    __CYAN__ = Color.Cyan.ToArgb();
                    __RED__ = Color.Red.ToArgb();
                    __DARKORANGE__ = Color.DarkOrange.ToArgb();
                    __KHAKI__ = Color.Khaki.ToArgb();
                    __PALEGREEN__ = Color.PaleGreen.ToArgb();
                    __BROWN__ = Color.Brown.ToArgb();
                    __BLUE__ = Color.Blue.ToArgb();
                    __MAGENTA__ = Color.Magenta.ToArgb();
                    __DARKGREEN__ = Color.DarkGreen.ToArgb();
                    Elt = new int[9];
                    Init(thePalette_);
                }

                /// <summary>
                /// Returns the colour for a role. Any n outside 0..8 gets slot 7, the default role,
                /// so a bad role index never throws.
                /// </summary>
                public Color this[int n]
                {
                    get
                    {
                        if (n >= 0 & n < 9) return IntToColor(Elt[n]);
                        else return IntToColor(Elt[7]);
                    }
                }
                public static Color IntToColor(int rgb)
                {
                    // Alpha is forced to 255 and the top byte of rgb is ignored; each cast keeps
                    // the low byte of its shift. For example, 0x00123456 gives R 0x12, G 0x34, B
                    // 0x56.
                    return Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
                }
                /// <summary>
                /// Fills Elt for a palette number. Any number other than 1 to 4, including 0, takes
                /// the default branch. In every branch slot 7 copies slot 1 and slot 8 copies slot
                /// 4, so the default role matches the foreground and variables match directives.
                /// </summary>
                private void Init(int palette_)
                {
                    switch (palette_)
                    {
                        default:
                            Elt[0] = __BLACK__;
                            Elt[1] = __WHITE__;
                            Elt[2] = __DARKORANGE__;
                            Elt[3] = __KHAKI__;
                            Elt[4] = __PALEGREEN__;
                            Elt[5] = __PALEGREEN__;
                            Elt[6] = Elt[1];
                            Elt[7] = Elt[1];
                            Elt[8] = Elt[4];
                            break;
                        case 1: //__PAL_BLACKandWHITE__
                            Elt[0] = __BLACK__;
                            Elt[1] = __WHITE__;
                            // Slots 2 to 7 copy the foreground, and slot 8 copies slot 4, which is
                            // already white, so all text is white on black.
                            Elt[2] = Elt[1];
                            Elt[3] = Elt[1];
                            Elt[4] = Elt[1];
                            Elt[5] = Elt[1];
                            Elt[6] = Elt[1];
                            Elt[7] = Elt[1];
                            Elt[8] = Elt[4];
                            break;
                        case 2: //__PAL_WHITEandBLACK__
                            // Mirror of case 1: all text is black on white.
                            Elt[0] = __WHITE__;
                            Elt[1] = __BLACK__;
                            Elt[2] = Elt[1];
                            Elt[3] = Elt[1];
                            Elt[4] = Elt[1];
                            Elt[5] = Elt[1];
                            Elt[6] = Elt[1];
                            Elt[7] = Elt[1];
                            Elt[8] = Elt[4];
                            break;
                        case 3: //__PAL_PRINT__
                            Elt[0] = __WHITE__;
                            Elt[1] = __BLACK__;
                            Elt[2] = __BROWN__;
                            Elt[3] = __BLUE__;
                            Elt[4] = __RED__;
                            // Slot 5 (labels) copies slot 4 only after slot 4 is set to red.
                            // Labels, directives and variables share one colour here, and SetRange
                            // adds bold or italic for this palette to keep them apart.
                            Elt[6] = Elt[1];
                            Elt[7] = Elt[1];
                            Elt[5] = Elt[4];
                            Elt[8] = Elt[4];
                            break;
                        case 4: //__PAL_USER__
                            // The only palette that gives each of roles 2 to 6 its own colour.
                            Elt[0] = __BLACK__;
                            Elt[1] = __WHITE__;
                            Elt[2] = __ORANGE__;
                            Elt[3] = __YELLOW__;
                            Elt[4] = __LIGHTGREEN__;
                            Elt[5] = __CYAN__;
                            Elt[6] = __RED__;
                            Elt[7] = Elt[1];
                            Elt[8] = Elt[4];
                            break;
                    }
                }
            }

            //coloriseur pour directive assembleur et mishell

            private const int __STATE_NOTHING__ = 0;
            /// <summary>
            /// Scanner states for Analyse_Ligne. IN_ states gather a token; END_ states colour the
            /// gathered range and return to NOTHING.
            /// </summary>
            private const int __STATE_COMMENT__ = 10;
            private const int __STATE_IN_STRING__ = 20;
            private const int __STATE_END_STRING__ = 21;
            private const int __STATE_IN_DIRECTIVE__ = 30;
            private const int __STATE_END_DIRECTIVE__ = 31;
            private const int __STATE_END_LABEL__ = 32;
            private const int __STATE_IN_VARIABLE__ = 33;
            private const int __STATE_END_VARIABLE__ = 34;
            private const int __STATE_NEED_CLOSE__ = 50;
            private const int __STATE_UNKNOW__ = 60;

            /// <summary>
            /// Role indices into a Gamme, also passed as the code argument to SetRange.
            /// </summary>
            private const int __BACK__ = 0;
            private const int __FORE__ = 1;
            private const int __COMMENT__ = 2;
            private const int __STRING__ = 3;
            private const int __DIRECTIVE__ = 4;
            private const int __LABEL__ = 5;
            private const int __UNKNOW__ = 6;
            private const int __DEFAULT__ = 7;
            private const int __VARIABLE__ = 8;
            private const int __NB_ITEM_GAMME__ = 9;
            private const int __NB_PALETTES__ = 5;

            /// <summary>
            /// Palette numbers. They are also positions in PaletteS and match the switch cases in
            /// Gamme.Init.
            /// </summary>
            private const int __PAL_DEFAULT__ = 0;
            private const int __PAL_BLACKandWHITE__ = 1;
            private const int __PAL_WHITEandBLACK__ = 2;
            private const int __PAL_PRINT__ = 3;
            private const int __PAL_USER__ = 4;

            /// <summary>
            /// For each letter a to z, the position in L_IndexInOrder of the first directive whose
            /// second character is that letter, or -1 if there is none.
            /// </summary>
            private int[] L_Alpha;
            /// <summary>
            /// Number of consecutive sorted positions belonging to each letter, counted from its
            /// L_Alpha start.
            /// </summary>
            private int[] L_NbTopic;
            /// <summary>
            /// Indices into L_Directive, listed in ascending CompareTo order.
            /// </summary>
            private int[] L_IndexInOrder = null;
            /// <summary>
            /// Selection flags for the sort in Build_Structure: true while an index has not yet
            /// been placed.
            /// </summary>
            private bool[] L_Pivot = null;
            /// <summary>
            /// True for letters that have at least one directive. CheckDirective reads a bucket
            /// only when this flag is set.
            /// </summary>
            private bool[] L_FLDE;

            private readonly RichTextBox Ref_RTB;
            /// <summary>
            /// The box's font at construction. SetRange builds every range font from its family and
            /// size, so a later replacement of rtb.Font is not seen.
            /// </summary>
            private readonly Font Ref_Font;

            /// <summary>
            /// Scratch values set by SetRange for the range being coloured.
            /// </summary>
            private Color RangeColor;
            private FontStyle FontAttribut;
            private readonly FontStyle Regular;
            private readonly FontStyle Bold;
            private readonly FontStyle Underline;
            private readonly FontStyle Italic;
            private string[] L_Directive;

            /// <summary>
            /// Index into PaletteS of the palette in use. The constructor, SetRange and
            /// Palette_Setting read colours through it.
            /// </summary>
            private int CurrentPalette;
            private List<Gamme> PaletteS;
            /// <summary>
            /// Names accepted by Palette_Setting, two per palette; Palette_Setting shows how a name
            /// maps to a palette number.
            /// </summary>
            private readonly string Palette_Descriptors;

            /// <summary>
            /// When limite_ is 0 the whole directive array is indexed; otherwise only the first
            /// limite_ entries are indexed, and limite_ must not exceed the array length.
            /// Build_Structure runs before any colouring, because CheckDirective reads the tables
            /// it fills.
            /// </summary>
            public MiShell_Colorize(RichTextBox rtb_, string[] directive_, int limite_ = 0)
            {
                Palette_Descriptors = "default | DEF ; Black&White | B_W ; White&Black | W_B  ; Print | PRN  ; User | USR ";
                PaletteS = new List<Gamme>();
                // Added in palette-number order, so PaletteS[n] is palette n.
                PaletteS.Add(new Gamme(__PAL_DEFAULT__)); //0
                PaletteS.Add(new Gamme(__PAL_BLACKandWHITE__)); //1
                PaletteS.Add(new Gamme(__PAL_WHITEandBLACK__)); //2
                PaletteS.Add(new Gamme(__PAL_PRINT__)); //3
                PaletteS.Add(new Gamme(__PAL_USER__)); //4
                CurrentPalette = 0;

                L_IndexInOrder = null;
                Ref_RTB = rtb_;
                Ref_Font = rtb_.Font;
                Regular = FontStyle.Regular;
                Bold = FontStyle.Bold;
                Underline = FontStyle.Underline;
                Italic = FontStyle.Italic;
                L_Directive = directive_;

                if (limite_ == 0)
                {
                    limite_ = L_Directive.Length;
                }
                Build_Structure(ref L_Directive, limite_);

                // Only the back and fore colours are set here. Token colours appear only after Run
                // is called.
                rtb_.BackColor = PaletteS[CurrentPalette][__BACK__];
                rtb_.ForeColor = PaletteS[CurrentPalette][__FORE__];
            }


            /// <summary>
            /// Colours every line from scratch. cumul_ is the character offset where the current
            /// line starts: Analyse_Ligne adds the line length, and the loop adds one for the
            /// single-character line break. For example, lines "ab" and "c" start at 0 and 3.
            /// </summary>
            public void Run()
            {
                int cumul_ = 0;

                foreach (String ligne in Ref_RTB.Lines)
                {
                    Analyse_Ligne(ligne, ref cumul_);
                    cumul_++;
                }
            }

            /// <summary>
            /// Recolours only the line containing PosCumul_. Analyse_Ligne treats the offset it is
            /// given as that line's first character, and with AllScan false it first resets the
            /// line to the default colour.
            /// </summary>
            public void Run(int PosCumul_)
            {

                int ligne_ = Ref_RTB.GetLineFromCharIndex(PosCumul_);

                int k = Ref_RTB.TextLength;
                // An empty box has an empty Lines array, so indexing it below would throw.
                if (k == 0) return;

                Analyse_Ligne(Ref_RTB.Lines[ligne_], ref PosCumul_, false);

            }

            /// <summary>
            /// Switches the palette by name and recolours the whole box when the palette actually
            /// changes. Returns true when Value_ matched a name. On no match it sets Retour_ and
            /// falls back to palette 0; on success Retour_ is left untouched.
            /// </summary>
            public bool Palette_Setting(String Value_, ref string Retour_)

            {
                char[] STR_SEPARATOR = { ';' , '|' };

                // Lower-casing and splitting on both separators gives ten names, two per palette
                // in palette order: the full name, then the short one. Only this list is
                // lower-cased, so "b_w" matches but "B_W" does not.
                string[] descripteur = Palette_Descriptors.ToLower().Trim().Split(STR_SEPARATOR);

                int k = -1;
                bool Bingo = false;
                int palette = CurrentPalette;

                foreach (string e in descripteur)
                {
                    k++;
                    // Each piece is trimmed before comparing, because the descriptor string has
                    // spaces around its separators.
                    if (e.Trim().Equals(Value_))
                    {
                        Bingo = true;
                        break;
                    }
                }

                if (Bingo)
                {
                    // With two names per palette, halving the piece index gives the palette
                    // number. For example, "b_w" is piece 3 and gives 1, and "usr" is piece 9 and
                    // gives 4.
                    palette = k / 2;

                }
                else
                {
                    palette = 0;
                    Retour_ = "Invalid Palette , Default palette is used .";
                }

                // Recolouring is skipped when the palette does not change, including an invalid
                // name while palette 0 is already in use.
                if (palette != CurrentPalette)
                {
                    CurrentPalette = palette;
                    Ref_RTB.BackColor = PaletteS[CurrentPalette][__BACK__];
                    Ref_RTB.ForeColor = PaletteS[CurrentPalette][__FORE__];
                    Run();
                }

                return (Bingo);
            }

            /// <summary>
            /// Colours the characters from start_ to end_ inclusive, so a one-character range has
            /// end_ equal to start_. The role code picks the colour from the current palette and a
            /// font style; codes with no case of their own use the default role.
            /// </summary>
            private void SetRange(int start_, int end_, int code_)
            {
                // Each call starts from Regular, so no style carries over from the previous range.
                FontAttribut = Regular;

                switch (code_)
                {
                    case __COMMENT__:
                        RangeColor = PaletteS[CurrentPalette][__COMMENT__];
                        FontAttribut = Italic;
                        break;
                    case __STRING__:
                        RangeColor = PaletteS[CurrentPalette][__STRING__];
                        break;
                    case __DIRECTIVE__:
                        RangeColor = PaletteS[CurrentPalette][__DIRECTIVE__];
                        break;
                    case __LABEL__:
                        RangeColor = PaletteS[CurrentPalette][__LABEL__];
                        // Only the print palette marks labels by style, because its label colour
                        // equals its directive colour.
                        if (CurrentPalette == __PAL_PRINT__) FontAttribut = Bold | Underline;
                        break;
                    case __VARIABLE__:
                        RangeColor = PaletteS[CurrentPalette][__VARIABLE__];
                        // Variables likewise share the directive colour in the print palette, so
                        // they are set apart by italics there.
                        if (CurrentPalette == __PAL_PRINT__) FontAttribut = Italic;
                        break;
                    case __UNKNOW__:
                        RangeColor = PaletteS[CurrentPalette][__UNKNOW__];
                        // Unknown tokens are bold and underlined in every palette.
                        FontAttribut = Bold | Underline;
                        break;
                    default:
                        RangeColor = PaletteS[CurrentPalette][__DEFAULT__];
                        break;
                }

                //colorisation et font
                Ref_RTB.SelectionStart = start_;
                // Colouring works through the selection: the range is selected, restyled and then
                // collapsed, which leaves the caret at start_.
                Ref_RTB.SelectionLength = end_ - start_ + 1;
                // A new Font is created for each range, built from the font captured at
                // construction.
                Ref_RTB.SelectionFont = new Font(Ref_Font.FontFamily, Ref_Font.Size, FontAttribut);
                Ref_RTB.SelectionColor = RangeColor;

                Ref_RTB.SelectionLength = 0; //annule la selection en cours
            }

            /// <summary>
            /// Scans one line and colours its tokens. CumulTotal is the box offset of the line's
            /// first character, and it is advanced by the line length for the caller. Each pass
            /// reads the character at i and the one after it. i moves forward only on a pass that
            /// leaves the state unchanged, so after a state change the same character is read again
            /// in the new state.
            /// </summary>
            private void Analyse_Ligne(string ligne_, ref int CumulTotal, bool AllScan = true)
            {
                //__STATE_NEED_CLOSE__ est provoqué par un retour a zero en fin de SB dans la boucle du SM, rien ni rajoute manuellement

                int cumulLocal = CumulTotal;
                int n = ligne_.Length;

                // Advanced before the empty-line return, so the caller's running offset stays
                // correct for empty lines too.
                CumulTotal += n;

                if (n == 0)
                {
                    return; //ligne vide 
                }

                // The extra character makes ligne_[i + 1] valid when i is the last real position,
                // n - 1. The look-ahead tests compare against it to detect the end of the line.
                ligne_ += "~";  // marque de fin de ligne virtuel

                if (!AllScan)
                {
                    // Single-line mode first clears earlier colouring from cumulLocal through
                    // cumulLocal + n, one past the last character.
                    SetRange(cumulLocal, cumulLocal + n, __DEFAULT__); //raz
                }

                byte state_machine = __STATE_NOTHING__;
                bool ExitLoop = false;
                bool jumpForward = false;
                char Target;
                char TargetForward;
                int i = 0;
                // Box offset where the token being gathered starts; every END state colours from
                // here.
                int start_directive = cumulLocal;

                string Token_Directive = string.Empty;
                string Token_Variable = string.Empty;

                while (!ExitLoop)
                {
                    // Compared after the switch to decide whether i advances.
                    int statebackup = state_machine;

                    Target = ligne_[i];
                    TargetForward = ligne_[i + 1];

                    switch (state_machine)
                    {
                        case __STATE_NOTHING__:
                            // jumpForward is set after a token recognised as $label. This pass
                            // then skips classifying the character at i, which is the delimiter
                            // that ended that token.
                            if (jumpForward)
                            {
                                jumpForward = false;
                                //le caracteres commerciaux ci-dessous ont deja fait l'objet d'une analyse; ils sont forcement validé
                            }
                            else
                            {
                                switch (Target)
                                {
                                    // A ';', or '/' followed by '/', starts a comment that runs to
                                    // the end of the line.
                                    case ';': state_machine = __STATE_COMMENT__; break;
                                    case '/': if (TargetForward == '/') { state_machine = __STATE_COMMENT__; } break;
                                    // start_directive records the position of the '$' itself.
                                    // Because i does not move on a state change, the '$' is also
                                    // the first character added to Token_Directive, and
                                    // CheckDirective relies on that.
                                    case '$':
                                        state_machine = __STATE_IN_DIRECTIVE__;
                                        start_directive = cumulLocal + i;
                                        Token_Directive = string.Empty;
                                        break;
                                    case '@':
                                        state_machine = __STATE_IN_VARIABLE__;
                                        start_directive = cumulLocal + i;
                                        Token_Variable = string.Empty;
                                        break;
                                    // A quote that is the last character of the line starts no
                                    // string. Otherwise i steps past the opening quote, so
                                    // IN_STRING does not take it for the closing one.
                                    case '"':
                                        //15/10/2021
                                        if (TargetForward != '~')
                                        {
                                            state_machine = __STATE_IN_STRING__;
                                            start_directive = cumulLocal + i;
                                            i++;
                                        }
                                        break;
                                }
                            }
                            break;
                        case __STATE_COMMENT__:
                            // Colours from the comment mark through cumulLocal + n, just past the
                            // line, and ends the scan.
                            SetRange(cumulLocal + i, cumulLocal + n, __COMMENT__);
                            ExitLoop = true;
                            break;
                        case __STATE_IN_STRING__:
                            // At the closing quote, i steps past it unless the quote ends the
                            // line, so END_STRING colours through the character after the quote
                            // and scanning resumes there. Example: in "ab" x, the quote at 3 moves
                            // i to 4, and positions 0 to 4 are coloured.
                            if (Target == '"')
                            {
                                state_machine = __STATE_END_STRING__;
                                if (TargetForward != '~') i++;
                            }
                            else
                            {
                                // Reaching the last character without a closing quote marks the
                                // string unknown, from the opening quote through that character.
                                if (TargetForward == '~')
                                {
                                    state_machine = __STATE_UNKNOW__;
                                }
                            }
                            break;
                        case __STATE_IN_DIRECTIVE__:
                            // A space or tab ends a directive, and a ':' ends a label. The
                            // delimiter is not added to the token, but it is included in the
                            // coloured range.
                            if (Target == ' ' | Target == '\t')
                            {
                                state_machine = __STATE_END_DIRECTIVE__;
                            }
                            else if (Target == ':')
                            {
                                state_machine = __STATE_END_LABEL__;
                            }
                            else
                            {
                                Token_Directive += Target.ToString();
                                // On the last character of the line, the token ends here without
                                // waiting for a delimiter.
                                if (TargetForward == '~')
                                {
                                    state_machine = __STATE_END_DIRECTIVE__;
                                }
                            }
                            break;
                        case __STATE_IN_VARIABLE__:
                            // Variables also end at '=' or ']', so a bracketed form such as
                            // [@name+...] colours only up to its delimiter. The delimiter is part
                            // of the coloured range.
                            if (Target == ' ' | Target == '\t' | Target == '=')
                            {
                                state_machine = __STATE_END_VARIABLE__;
                            }
                            else if (Target == ']')// 17/10/2021 pour : @fv_reg_sc3 := [@ddp+$0018] 3
                            {
                                state_machine = __STATE_END_VARIABLE__;
                            }
                            else
                            {
                                Token_Variable += Target.ToString();
                                if (TargetForward == '~')
                                {
                                    state_machine = __STATE_END_VARIABLE__;
                                }
                            }
                            break;
                        case __STATE_END_DIRECTIVE__:
                            // CheckDirective returns 0 for an unknown name, 1 for a known
                            // directive and 2 for $label; a 0 colours the token as unknown.
                            int type = CheckDirective(Token_Directive);
                            if (type == 2) jumpForward = true; //24/10/2021 pour le $label

                            SetRange(start_directive, cumulLocal + i, type > 0 ? __DIRECTIVE__ : __UNKNOW__);
                            state_machine = __STATE_NOTHING__;
                            // If the token ended on the last character, nothing remains to scan;
                            // the label and variable cases below test the same thing.
                            if (i == (n - 1))
                            {
                                ExitLoop = true;
                            }
                            break;

                        case __STATE_END_LABEL__:
                            SetRange(start_directive, cumulLocal + i, __LABEL__);
                            state_machine = __STATE_NOTHING__;
                            if (i == (n - 1)) ExitLoop = true;
                            break;

                        // END_STRING and UNKNOW do not test for the end of the line. They return
                        // to NOTHING, which ends the loop once i steps to n.
                        case __STATE_END_STRING__:
                            SetRange(start_directive, cumulLocal + i, __STRING__);
                            state_machine = __STATE_NOTHING__;
                            break;

                        case __STATE_END_VARIABLE__:
                            SetRange(start_directive, cumulLocal + i, __VARIABLE__);
                            state_machine = __STATE_NOTHING__;
                            if (i == (n - 1)) ExitLoop = true;
                            break;

                        case __STATE_UNKNOW__:
                            SetRange(start_directive, cumulLocal + i, __UNKNOW__);
                            state_machine = __STATE_NOTHING__;
                            break;

                        case __STATE_NEED_CLOSE__:
                            if (statebackup == __STATE_NOTHING__)
                            {
                                ExitLoop = true;
                            }
                            break;

                    }

                    if (!ExitLoop)
                    {
                        if (state_machine == statebackup)
                        {
                            // Advance only when this pass changed nothing. When i reaches n, a
                            // NOTHING state ends the scan.
                            if ((i = i + 1) == n)
                            {
                                if (state_machine == __STATE_NOTHING__)
                                {
                                    ExitLoop = true;
                                }
                                else
                                {
                                    // Reached only when the line runs out while a state other than
                                    // NOTHING stays unchanged.
                                    state_machine = __STATE_NEED_CLOSE__;
                                }
                            }
                        }
                    }

                }

            }
            /// <summary>
            /// Looks up a token that includes its leading '$'. Its second character selects the
            /// letter bucket, and only that bucket's entries are compared, with each reference
            /// trimmed and lower-cased. Tokens of two characters or fewer, or whose second
            /// character is not a to z after lower-casing, return 0. Example: "$IF" becomes "$if",
            /// picks bucket 'i' and returns 1 if "$if" is in the list.
            /// </summary>
            private int CheckDirective(string directive_)
            {
                if (directive_.Length > 2) //shortest directive is : $if
                {
                    directive_ = directive_.ToLower();
                    int ndx = (int)(directive_[1]) - (int)('a');
                    if (ndx >= 0 & ndx <= 25)
                    {
                        if (L_FLDE[ndx])
                        {
                            // A bucket is a run of nb consecutive sorted positions starting at
                            // first.
                            int first = L_Alpha[ndx];
                            int nb = L_NbTopic[ndx];
                            for (int j = 0; j < nb; j++)
                            {
                                int w = L_IndexInOrder[first + j];
                                string directive_Ref = L_Directive[w].ToLower().Trim();

                                // In the 'l' bucket, the token "$label" returns 2 when its entry is
                                // reached.
                                if ((ndx == 11) & (directive_Ref.Equals("$label")) & (directive_.Equals("$label")))

                                {
                                    //le $label seul c'est un success
                                    return 2;
                                }

                                if (directive_Ref.Equals(directive_))
                                {
                                    return 1;
                                }
                            }
                        }
                    }
                }
                return 0;
            }
            /// <summary>
            /// Builds the lookup tables from the first limite_ directives. A selection sort fills
            /// L_IndexInOrder; then each letter gets the start and length of its run in that order.
            /// Each directive needs at least two characters, with a second character from 'a' to
            /// 'z'; otherwise the bucket step indexes outside L_Alpha.
            /// </summary>
            private void Build_Structure(ref string[] directive_, int limite_)
            {
                int number_directive = limite_;
                L_IndexInOrder = new int[number_directive];
                L_Pivot = new bool[number_directive];
                L_Alpha = new int[26];
                L_NbTopic = new int[26];
                L_FLDE = new bool[26];

                bool ExitLoop;
                bool ExitLoop2;
                int pivot;
                int i;
                int cumul;
                bool ExitLoop3;
                int nextalpha;
                int follower;

                //--- raz
                for (int j = 0; j < number_directive; j++)
                {
                    // All positions start as not yet placed.
                    L_IndexInOrder[j] = -1;
                    L_Pivot[j] = true;

                }

                for (int j = 0; j < 26; j++)
                {
                    L_Alpha[j] = -1;
                    L_NbTopic[j] = 0;
                    L_FLDE[j] = false;
                }

                ExitLoop = false;
                cumul = 0;
                i = 0;

                // Each outer pass finds the smallest unplaced entry. pivot starts at the first
                // unplaced index, and every later unplaced index that compares smaller replaces
                // it; the strict < keeps the earlier index among equal strings. The pass places
                // that entry and clears its flag, and the loop stops after number_directive
                // passes, when no unplaced index remains.
                while (!ExitLoop)
                {
                    pivot = -1;
                    if (Next_K(ref pivot, L_Pivot, number_directive))
                    {
                        cumul = pivot;
                        ExitLoop2 = false;
                        while (!ExitLoop2)
                        {
                            if (Next_K(ref cumul, L_Pivot, number_directive))
                            {
                                if (L_Directive[cumul].CompareTo(L_Directive[pivot]) < 0)
                                {
                                    pivot = cumul;
                                }
                            }
                            else
                            {
                                ExitLoop2 = true;
                            }
                        }

                        L_IndexInOrder[i++] = pivot;
                        L_Pivot[pivot] = false;
                    }
                    else ExitLoop = true;
                }

                //key represente un index ou -1 , l_alpha represente une lettre de l'alphabet , l_indexinorder represente un tableau index a  repartir sur l'alphabet (en ordre alphabetique)
                i = -1;
                // Walking the sorted positions, the first time a letter is seen records where its
                // run begins. This relies on the sort keeping entries with the same second
                // character together. Example: sorted "$call", "$cmp", "$if" give L_Alpha['c'] = 0
                // and L_Alpha['i'] = 2.
                foreach (int key_ in L_IndexInOrder)
                {
                    i++;
                    char alpha = L_Directive[key_][1];
                    int ndx = (int)(alpha) - (int)('a');
                    if (L_Alpha[ndx] == -1) L_Alpha[ndx] = i;
                }

                for (int j = 0; j < 26; j++)
                {
                    L_FLDE[j] = !(L_Alpha[j] == -1);
                }

                ExitLoop3 = false;
                pivot = -1;

                // Each count is the gap to the next non-empty letter's start, and the last letter
                // takes the rest. With starts c = 0 and i = 2 and three directives, c gets 2 and i
                // gets 1.
                while (!ExitLoop3)
                {
                    nextalpha = Next_Alpha(ref pivot);
                    if (nextalpha != -1)
                    {
                        follower = pivot;
                        if (Next_Alpha(ref follower) != -1)
                        {
                            L_NbTopic[pivot] = L_Alpha[follower] - L_Alpha[pivot];
                        }
                        else
                        {
                            L_NbTopic[pivot] = number_directive - L_Alpha[pivot];
                        }
                    }
                    else
                    {
                        ExitLoop3 = true;
                    }
                }
            }

            /// <summary>
            /// Moves k to the next index after it whose flag is true and returns true, or returns
            /// false once k reaches Count_ - 1. Starting from -1 finds the first flagged index.
            /// </summary>
            private bool Next_K(ref int k, bool[] tbl, int Count_)
            {
                while (true)
                {
                    if (k < Count_ - 1)
                    {
                        if (tbl[++k]) return true;
                    }
                    else return false;
                }
            }
            /// <summary>
            /// Moves alpha_k to the next letter with a non-empty bucket and returns that bucket's
            /// start, or returns -1 after 'z'. Start from -1 to get the first letter.
            /// </summary>
            private int Next_Alpha(ref int alpha_k)
            {
                while (true)
                {
                    if (alpha_k < 25)
                    {
                        if (L_Alpha[++alpha_k] != -1) return L_Alpha[alpha_k];
                    }
                    else return -1;
                }
            }

        }



        /// <summary>
        /// Margin beside a RichTextBox, built from three labels in the first panel of a
        /// SplitContainer: breakpoints, line numbers and the active-line mark. Each label is as
        /// tall as all numbered lines and is scrolled by moving its Top, so a pixel row in a label
        /// maps to a line by dividing by HauteurLigne. The shell is reached through the
        /// __ColumnNotify callback, which decides which lines may hold breakpoints.
        /// </summary>
        public class MiShell_Marges
        {

            //service de ligne marge gauche pour 3 fonctions

            //services provider
            public static class Constante
            {
                /// <summary>
                /// Bit flags for Set_Marge: numbers with breakpoints, the mark column, or both.
                /// </summary>
                public const int __MiMa__None__ = 0x0;
                public const int __MiMa__Number__ = 0x1;
                public const int __MiMa__Mark__ = 0x2;
                public const int __MiMa__All__ = __MiMa__Number__ | __MiMa__Mark__;

                /// <summary>
                /// Codes passed as the first argument of __ColumnNotify. This class passes the
                /// zero-based line index in the complement argument.
                /// </summary>
                public const int __GET_INFOLIGNE__ = 5202; //Message.u32 = id_Msg ; wParam.u8[0] = Line#
                public const int __DEBUG_FROM_MARGE__ = 5203; //Message.u32 = id_Msg ; wParam.u8[0] = Line#
                public const int __IS_UTILE_ACTION__ = 5204; //message identique a __GET_INFOLIGNE__
            }

            /// <summary>
            /// Callback into the shell. whattodo_ is a Constante code, complement is a line index
            /// and texte_ carries debug text; the bool answers the line queries.
            /// </summary>
            public delegate bool __ColumnNotify(int whattodo_, int complement, string texte_);

            /// <summary>
            /// Codes for Margin_ON_or_OFF. __NUMBER_MARGE__ is also the side of a breakpoint square
            /// and the initial height of two labels.
            /// </summary>
            private const int __NUMBER_MARGE__ = 10;
            private const int __ANIMVIEW_MARGE__ = 20;
            /// <summary>
            /// Number of lines numbered when the margin is first built.
            /// </summary>
            private const int __MAXLIGNE__ = 200;


            private SplitContainer mother;
            private RichTextBox compagnon;
            private SplitterPanel placeholder;

            //Marge (Panel 1 of splitcontainer)
            private Label l_mark;
            private Label l_breakpoint;
            private Label l_number;

            /// <summary>
            /// Layout for drawing the mark glyph, centred vertically in MarkRect.
            /// </summary>
            private StringFormat sf;
            private Brush MarkBrush;
            /// <summary>
            /// Only its Y changes at paint time.
            /// </summary>
            private RectangleF MarkRect;


            /// <summary>
            /// Number of lines currently numbered. After construction and after NewFile it is also
            /// the size of Tbl_BreakPointLigne.
            /// </summary>
            private int Current_NbLigne;

            // cross refererence with shell
            private __ColumnNotify ColumnNotify;

            /// <summary>
            /// One flag per line, true where a breakpoint is set.
            /// </summary>
            private bool[] Tbl_BreakPointLigne;
            /// <summary>
            /// Pixel height of one line in the number font, used for every conversion between lines
            /// and pixels.
            /// </summary>
            private int HauteurLigne;
            private int W_3digits;//Width for 3 digits number
            private int W_4digits;//Width for 4 digits number
            /// <summary>
            /// Index of the line that shows the mark, or -1 for none.
            /// </summary>
            private int Mark_Active;


            /// <summary>
            /// True while the controls are being created, so the paint handlers draw nothing.
            /// </summary>
            private bool f_AffichageInterdit;
            /// <summary>
            /// Passed from Ask_ForBreakPointDraw to L_breakpoint_Paint: the new state of the
            /// clicked line, and whether the next paint covers only that square.
            /// </summary>
            private bool f_BreakPoint_ON;
            private bool f_FromClick;
            /// <summary>
            /// Breakpoints are reported only while the number column is shown, and the mark is
            /// repainted only while its column is shown.
            /// </summary>
            private bool BreakPoint_State;
            private bool Mark_State;

            /// <summary>
            /// Sends debug text to the shell through the callback.
            /// </summary>
            private void Output(string texte_)
            {
                ColumnNotify(Constante.__DEBUG_FROM_MARGE__, 0, texte_);
            }

            /// <summary>
            /// The order matters: the labels must exist before HauteurLigne and the widths are
            /// measured from l_number's font, and Builder needs those sizes. MarkRect is created
            /// while HauteurLigne is still 0; L_mark_Paint sets its Y on each draw. The margin
            /// stays hidden until Set_Marge is called with another code.
            /// </summary>
            public MiShell_Marges(SplitContainer mother_, RichTextBox compagnon_, __ColumnNotify columnNotify_)
            {
                //cross refererence with shell
                mother = mother_;
                placeholder = mother.Panel1;
                compagnon = compagnon_;
                ColumnNotify = columnNotify_;

                //Graphic tools
                sf = new StringFormat(StringFormatFlags.NoClip)
                {
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Center
                };

                MarkBrush = new SolidBrush(Color.LightGreen);
                MarkRect = new RectangleF(-3, HauteurLigne + 5, 12, 12);

                Current_NbLigne = __MAXLIGNE__;
                BreakPoint_State = false;
                Mark_State = false;
                Mark_Active = -1;

                // Painting is blocked while the labels are added.
                f_AffichageInterdit = true;
                CreateControls(placeholder);
                f_AffichageInterdit = false;

                HauteurLigne = Get_HauteurLigne();
                W_3digits = Get_NumberWidth(999);
                W_4digits = Get_NumberWidth(9999);

                Builder(compagnon_, ref HauteurLigne);
                ReSizeContainer();

                Set_TblBreakPoint(Current_NbLigne);
                Set_Marge(Constante.__MiMa__None__);
            }

            /// <summary>
            /// Both branches end with a fresh all-false table of NbElt_ entries, so any earlier
            /// breakpoints are dropped.
            /// </summary>
            private void Set_TblBreakPoint(int NbElt_, bool Update_ = false)
            {
                if (Tbl_BreakPointLigne == null)
                {
                    Tbl_BreakPointLigne = new bool[NbElt_];
                    for (int i = 0; i < NbElt_; i++) Tbl_BreakPointLigne[i] = false;
                }
                else
                {
                    string tampon = string.Empty;
                    if (Update_)
                    {
                        for (int i = 0; i < Tbl_BreakPointLigne.Length; i++)
                        {
                            if (Tbl_BreakPointLigne[i])
                            {
                                tampon += "," + i.ToString();
                            }
                        }
                    }

                    Tbl_BreakPointLigne = new bool[NbElt_];
                    for (int i = 0; i < NbElt_; i++) Tbl_BreakPointLigne[i] = false;
                }
            }
            /// <summary>
            /// Clears every flag in place and keeps the table size.
            /// </summary>
            private void Reset_TblBreakPoint()
            {
                for (int i = 0; i < Tbl_BreakPointLigne.Length; i++)
                {
                    Tbl_BreakPointLigne[i] = false;
                }
            }
            /// <summary>
            /// Creates the three labels and adds them to the panel. The positions and sizes set
            /// here are provisional; Set_Width, Set_Height and Set_TopAlignement replace them.
            /// Paint handlers go on the mark and breakpoint labels, and clicks are handled on the
            /// number label.
            /// </summary>
            private void CreateControls(Panel container_)
            {
                container_.SuspendLayout();

                l_mark = new Label();
                l_mark.BackColor = Color.Black;
                l_mark.Font = new Font("Wingdings", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 2);
                l_mark.Location = new Point(31, 9);
                l_mark.Name = "m";
                l_mark.Size = new Size(12, __NUMBER_MARGE__);
                l_mark.TabIndex = 2;
                l_mark.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                l_mark.Paint += L_mark_Paint;

                //Label2
                l_breakpoint = new Label();
                l_breakpoint.BackColor = Color.Black;
                l_breakpoint.Font = new Font("Consolas", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                l_breakpoint.Location = new Point(64, 7);
                l_breakpoint.Name = "b";
                l_breakpoint.Size = new Size(12, __NUMBER_MARGE__);
                l_breakpoint.TabIndex = 2;
                l_breakpoint.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
                l_breakpoint.Paint += L_breakpoint_Paint;

                //Label2 
                l_number = new Label();
                l_number.AutoSize = true;
                l_number.BackColor = Color.Black;
                l_number.Cursor = Cursors.Hand;
                l_number.Font = new Font("Consolas", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
                l_number.ForeColor = Color.WhiteSmoke;
                l_number.Location = new Point(22, 3);
                l_number.Name = "n";
                l_number.Size = new Size(12, 12);
                l_number.TabIndex = 1;
                // Placeholder text, replaced by Set_Number.
                l_number.Text = @"999";
                l_number.Click += Click_on_Number;

                container_.Controls.Add(l_mark);
                container_.Controls.Add(l_breakpoint);
                container_.Controls.Add(l_number);

                container_.ResumeLayout();
                container_.PerformLayout();
            }
            /// <summary>
            /// Lays out the margin for Current_NbLigne lines at 3-digit width. Each line gets
            /// HauteurLigne + 2 pixels of label height; for example, 200 lines at height 22 make
            /// the labels 4800 pixels tall.
            /// </summary>
            private void Builder(RichTextBox compagnon_, ref int HauteurLigne)
            {
                int MaxNumeroLigne = Current_NbLigne;
                Set_TopAlignement();
                Set_Number(MaxNumeroLigne);
                Set_Width(W_3digits);
                Set_Height((HauteurLigne + 2) * MaxNumeroLigne);
            }

            /// <summary>
            /// Gives all three labels the same Top so their rows line up.
            /// </summary>
            private void Set_TopAlignement(int offset_ = 0)
            {
                l_number.Top = offset_;
                l_mark.Top = l_number.Top;
                l_breakpoint.Top = l_number.Top;
            }
            /// <summary>
            /// Places the columns from left to right: breakpoints (12 pixels), numbers, then the
            /// mark (12 pixels).
            /// </summary>
            private void Set_Width(int numberwidth_)
            {
                l_breakpoint.Left = 0;
                l_breakpoint.Width = 12;
                l_number.Left = l_breakpoint.Width;
                l_number.Width = numberwidth_;
                l_mark.Left = l_number.Left + l_number.Width;
                l_mark.Width = 12;
            }

            private void Set_Height(int hauteurtotale_)
            {
                l_number.Height = hauteurtotale_;
                l_mark.Height = l_number.Height;
                l_breakpoint.Height = l_number.Height;
            }
            /// <summary>
            /// Builds the number column text: one number per line from 1 to max_, zero-padded to 3
            /// digits, or to 4 above 999, with no break after the last. Example: max_ 3 gives 001,
            /// 002 and 003 on three lines.
            /// </summary>
            private void Set_Number(int max_)
            {
                string mf = "D3";
                if (max_ > 999)
                {
                    mf = "D4";
                }

                string number = string.Empty;
                for (int i = 1; i < max_; i++)
                {
                    number += i.ToString(mf) + "\r\n";
                }
                number += max_.ToString(mf);
                l_number.Text = number;
            }
            /// <summary>
            /// One line's height is taken from the measured height of "999" in the number font.
            /// </summary>
            private int Get_HauteurLigne()
            {
                return (TextRenderer.MeasureText(@"999", l_number.Font).Height);
            }

            /// <summary>
            /// Width of three digits, or of four when max_ exceeds 999.
            /// </summary>
            private int Get_NumberWidth(int max_)
            {
                string ex = @"999";
                if (max_ > 999)
                {
                    ex = @"9999";
                }
                return (TextRenderer.MeasureText(ex, l_number.Font).Width);
            }

            /// <summary>
            /// Sets the first panel's width to hold all three columns.
            /// </summary>
            private void ReSizeContainer()
            {
                int sum = l_breakpoint.Width + l_number.Width + l_mark.Width;

                mother.SplitterDistance = sum;
            }

            /// <summary>
            /// The number code toggles the breakpoint and number columns together. The mark column
            /// sits right after the numbers when they are visible, and at the left edge otherwise,
            /// so the number column must be switched first.
            /// </summary>
            private void Margin_ON_or_OFF(int name_, bool state_)
            {

                switch (name_)
                {
                    case __NUMBER_MARGE__:
                        l_breakpoint.Visible = state_;
                        l_number.Visible = state_;
                        break;
                    case __ANIMVIEW_MARGE__:
                        l_mark.Left = l_number.Visible ? (l_breakpoint.Width + l_number.Width) : 0;
                        l_mark.Visible = state_;
                        break;
                }
            }
            private void Raz_TblBreakPoint()
            {
            }
            /// <summary>
            /// The panel width is the sum of the visible columns, and at least 1 pixel when none is
            /// shown.
            /// </summary>
            private void SetContainerWidth(bool number_, bool mark_)
            {
                int sum = (number_ ? (l_breakpoint.Width + l_number.Width) : 0)
                        + (mark_ ? l_mark.Width : 0);

                sum = Math.Max(1, sum);
                mother.SplitterDistance = sum;
            }

            //Zone animview du shell verticale indiquant la ligne ou est placé le busy
            private void L_mark_Paint(object sender, PaintEventArgs e)
            {
                // Draws the mark glyph at row Mark_Active, 5 pixels below the row's top. Nothing
                // is drawn during creation, with no active line, or when the line is at or beyond
                // Current_NbLigne.
                if (f_AffichageInterdit) return;

                if (Mark_Active < 0) return;

                Graphics g = e.Graphics;

                for (int y = 0; y < Current_NbLigne; y++)
                {
                    if (y == Mark_Active)
                    {                        
                        MarkRect.Y = (y * HauteurLigne) + 5;
                        g.DrawString("\uF0D8", l_mark.Font, MarkBrush, MarkRect, sf);

                        break;
                    }

                }


            }

            //Zone des numeros de ligne, interception du click pour breakpoint
            private void Click_on_Number(object sender, EventArgs e)
            {
                var position = l_number.PointToClient(Control.MousePosition);
                int numeroligne = position.Y / HauteurLigne;

                if (numeroligne < 0)
                {
                    Output(string.Format(@"??? line <0 Top = {0}   Compagnon.Top = {1} n° de ligne : {2}", l_breakpoint.Top, compagnon.Top, numeroligne));
                    return;
                }

                // The shell decides through __GET_INFOLIGNE__ whether the line may hold a
                // breakpoint; only then is the flag toggled and its square redrawn.
                if (ColumnNotify(Constante.__GET_INFOLIGNE__, numeroligne, ""))
                {
                    Tbl_BreakPointLigne[numeroligne] = !Tbl_BreakPointLigne[numeroligne];
                    Ask_ForBreakPointDraw(numeroligne);
                }
            }
            /// <summary>
            /// Invalidates only the line's 10-by-10 square, 5 pixels below the row's top, and flags
            /// the next paint as a single-square update carrying the new state.
            /// </summary>
            private void Ask_ForBreakPointDraw(int line_)
            {
                f_BreakPoint_ON = Tbl_BreakPointLigne[line_];
                Rectangle refresh = new Rectangle(0, (line_ * HauteurLigne) + 5, __NUMBER_MARGE__, __NUMBER_MARGE__);
                f_FromClick = true;
                l_breakpoint.Invalidate(refresh, true);  // cela déclenche la procedure L_breakpoint_Paint
            }
            /// <summary>
            /// After a click, fills the clip rectangle red if the breakpoint is set and black if it
            /// was cleared. Otherwise redraws every set breakpoint from the table, reading rows up
            /// to Current_NbLigne, which matches the table's size.
            /// </summary>
            private void L_breakpoint_Paint(object sender, PaintEventArgs e)
            {
                if (f_AffichageInterdit) return;

                Graphics g = e.Graphics;
                Rectangle refresh = e.ClipRectangle;


                if (f_FromClick)
                {
                    g.FillRectangle(f_BreakPoint_ON ? Brushes.Red : Brushes.Black, refresh);
                    f_FromClick = false;

                }
                else
                {
                    int MaxY = Current_NbLigne;

                    for (int y = 0; y < MaxY; y++)
                    {
                        if (Tbl_BreakPointLigne[y])
                        {
                            RectangleF BouillonRect = new RectangleF(0, (y * HauteurLigne) + 5, __NUMBER_MARGE__, __NUMBER_MARGE__);
                            g.FillRectangle(Brushes.Red, BouillonRect);
                        }

                    }
                    if (f_FromClick) f_FromClick = false; //lorsqu'il s'agit du premier affichage
                }
            }

            /// <summary>
            /// Sets the line that shows the mark, or -1 for none; it repaints only when the mark
            /// column is on.
            /// </summary>
            public int LigneActive
            {
                set
                {
                    Mark_Active = value;
                    if (Mark_State) l_mark.Invalidate();//provoque l_mark_Paint
                }
            }
            /// <summary>
            /// True only while the number column is on, the line lies within both the table and the
            /// text, and its flag is set.
            /// </summary>
            public bool IsItBreakPoint(int ligne_)
            {
                if (BreakPoint_State)
                {
                    if (ligne_ >= 0)
                    {
                        if (ligne_ < Tbl_BreakPointLigne.Length)
                        {
                            if (ligne_ < compagnon.Lines.Length)
                            {
                                if (Tbl_BreakPointLigne[ligne_])
                                {
                                    return true;
                                }
                            }                 
                        }           
                    }
                }
                return false;
            }
            /// <summary>
            /// Shows or hides columns by Constante code and sets whether breakpoints and the mark
            /// are honoured. Codes with no case of their own act like __MiMa__None__.
            /// </summary>
            public void Set_Marge(int code)
            {
                switch (code)
                {
                    case Constante.__MiMa__None__:
                    default:
                        Raz_TblBreakPoint();
                        Margin_ON_or_OFF(__NUMBER_MARGE__, false);
                        Margin_ON_or_OFF(__ANIMVIEW_MARGE__, false);
                        SetContainerWidth(false, false);
                        BreakPoint_State = false;
                        Mark_State = false;
                        break;
                    case Constante.__MiMa__Number__:
                        Margin_ON_or_OFF(__NUMBER_MARGE__, true);
                        Margin_ON_or_OFF(__ANIMVIEW_MARGE__, false);
                        SetContainerWidth(true, false);
                        BreakPoint_State = true;
                        Mark_State = false;
                        break;
                    case Constante.__MiMa__Mark__:
                        Raz_TblBreakPoint();
                        Margin_ON_or_OFF(__NUMBER_MARGE__, false);
                        Margin_ON_or_OFF(__ANIMVIEW_MARGE__, true);
                        SetContainerWidth(false, true);
                        BreakPoint_State = false;
                        Mark_State = true;
                        break;
                    case Constante.__MiMa__All__:
                        Margin_ON_or_OFF(__NUMBER_MARGE__, true);
                        Margin_ON_or_OFF(__ANIMVIEW_MARGE__, true);
                        SetContainerWidth(true, true);
                        BreakPoint_State = true;
                        Mark_State = true;
                        break;
                }
            }

            public void Scroll(int firstline_)
            {
                l_number.Top = -(firstline_ * HauteurLigne) + 2;
                l_breakpoint.Top = l_number.Top;
                l_mark.Top = l_number.Top;
            }

            public void NewFile()
            {
                int MaxLigne = compagnon.Lines.Length;
                // Clears the mark, repainting it if the mark column is on.
                LigneActive = -1;

                // A text shorter than the current margin keeps the margin and only clears
                // breakpoints. A longer one sets the margin's line count and rebuilds numbers,
                // width, height and the table.
                if (MaxLigne < Current_NbLigne)
                {
                    Reset_TblBreakPoint();
                }
                else
                {
                    Current_NbLigne = MaxLigne;
                    Set_TopAlignement();
                    Set_Number(MaxLigne);
                    // The width follows the new count, using four digits above 999.
                    Set_Width(Get_NumberWidth(MaxLigne));
                    Set_Height((HauteurLigne + 2) * MaxLigne);
                    Set_TblBreakPoint(MaxLigne);
                }
            }
            /// <summary>
            /// Checks breakpoints against the current text. Flags past the last line are cleared,
            /// and flags on existing lines are kept only if the shell answers true to
            /// __IS_UTILE_ACTION__. Each cleared flag has its square repainted.
            /// </summary>
            public void ReScan()
            {
                //chaque xx caractere on s'apprete a scruter le texte en rebuilding
                int MaxLigne = compagnon.Lines.Length;
                LigneActive = -1;

                for (int i = 0; i < Tbl_BreakPointLigne.Length; i++)
                {
                    if (i >= MaxLigne)
                    {
                        //la ligne de bp se trouve apres la derniere du texte
                        if (Tbl_BreakPointLigne[i])
                        {
                            Tbl_BreakPointLigne[i] = false;
                            Ask_ForBreakPointDraw(i);
                        }
                    }
                    else
                    {
                        if (Tbl_BreakPointLigne[i])
                        {
                            if (!ColumnNotify(Constante.__IS_UTILE_ACTION__, i, ""))
                            {
                                Tbl_BreakPointLigne[i] = false;
                                Ask_ForBreakPointDraw(i);
                            }

                        }

                    }

                }
            }
        }



    }
}
