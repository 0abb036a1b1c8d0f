/*
 * Compiles assignment and comparison lines into MiShell_Affectation entries, and expands
 * [@name.format] references in text at run time. CompileExpression steps through the CTE_Analyse
 * phases in order. Each phase consumes its part from the front of the working string and records
 * what it found with affectation.Set; Variable, Format, Unaire and Operande are those phase
 * helpers. An entry is opened with INITIALISATION, filled one field at a time, and closed with
 * FINALISE or ABANDON, so two compilations must not interleave. Substitute and ValeurTexte read
 * variables by name, and Setting applies "Nom = Valeur" settings to the link.
 */
using System;
using DaldeTia.MiShell_CaractereSet;
using DaldeTia.Mishell_Constantes;
using WhatData = DaldeTia.MiShell_2020.CTE_Analyse.WhatData;

namespace DaldeTia.MiShell_2020
{
    /// <summary>
    /// L'analyseur des lignes @var := … et des comparaisons : il suit les phases de CTE_Analyse
    /// et remplit MiShell_Affectation. Ici aussi la substitution [@nom.format] et le gestionnaire
    /// des réglages ($set, /comsetting=, /$set=).
    /// </summary>
    public partial class MiShell
    {
        /// <summary>
        /// Turns the failure code left by TryInstallVariable into a message. Any code not listed,
        /// including the 0 that Variable passes when the variable prefix is missing, gives
        /// "variable attendue".
        /// </summary>
        internal static string VariableErreur(int code_)
        {
            switch (code_)
            {
                case CTE_ERROR._ERR_VAR_MISHNOTALLOWED__: return "variable MISH_ inconnue";
                case CTE_ERROR._ERR_VAR_OUTOFNBCAR__: return "nom de variable trop long";
                case CTE_ERROR._ERR_VAR_NAMEISMISSING__: return "nom de variable absent";
                case CTE_ERROR._ERR_VAR_OUTOFSPEC__: return "nom de variable réservé";
                case CTE_ERROR._ERR_VAR_NAMEINVALID_: return "nom de variable incorrect";
                case CTE_ERROR._ERR_VAR_FIRSTISDIGIT_: return "le nom de variable commence par un chiffre";
            }
            return "variable attendue";
        }

        /// <summary>
        /// Compile une affectation (WORD_AFFECT) ou une comparaison (WORD_COMPAR) ; index_ reçoit
        /// l'élément de MiShell_Affectation. Rend le texte de l'erreur, ou null.
        /// </summary>
        private string CompileExpression(string texte_, int kind_, int ligne_, ref int index_)
        {
            bool affect = kind_ == CTE_Global.WORD_AFFECT;
            // The end-of-line marker is appended so every phase can test s[0] without running off
            // the string; after the last phase only this marker may remain.
            string s = texte_.Trim() + CTE_MISHELL.__FdL__;
            string erreur = null;
            // Opens the entry with the statement kind and the script line number.
            affectation.Set(WhatData.INITIALISATION, kind_);
            affectation.Set(WhatData.EXTRAINFO, ligne_);

            // An assignment starts at its left variable; a comparison has no left side and starts
            // at the first optional unary operator.
            int phase = affect ? CTE_Analyse.__LEFT__ : CTE_Analyse.__UNAIRE__A;
            while (phase < CTE_Analyse.__FdT)
            {
                // Spaces are dropped before every phase, so no helper has to skip them.
                s = s.TrimStart(' ');
                switch (phase)
                {
                    case CTE_Analyse.__LEFT__: erreur = Variable(ref s, WhatData.LEFT_VALUE, WhatData.LEFT_INDEXEUR, ligne_); break;
                    case CTE_Analyse.__FORMAT__L: erreur = Format(ref s, WhatData.LEFT_QUALIFIER); break;
                    case CTE_Analyse.__EGAL__:
                        // Checks for ':' and uses Is_Affectation to check the next two characters,
                        // then removes the first two; a line too short for that fails.
                        if (s.Length > 2 && s[0] == ':' && MiShell_CharSet.Is_Affectation(s[1], s[2])) s = s.Substring(2);
                        else erreur = "':=' attendu";
                        break;
                    case CTE_Analyse.__UNAIRE__A: Unaire(ref s, WhatData.RIGHT_UNAIRE_A); break;
                    case CTE_Analyse.__RIGHT__A: erreur = Operande(ref s, true, ligne_); break;
                    case CTE_Analyse.__FORMAT__Ra: erreur = Format(ref s, WhatData.RIGHT_QUALIFIER_A); break;
                    case CTE_Analyse.__OPERATEUR:
                        int op = 0;
                        // The expression ended after the first operand.
                        if (s[0] == CTE_MISHELL.__FdL__)
                        {
                            // For an assignment this jumps to the last phase, and the step after
                            // the switch moves past it, so the operator and second-operand phases
                            // are skipped; a comparison must have an operator.
                            if (affect) phase = CTE_Analyse.__FORMAT__Rb;
                            else erreur = "opérateur de comparaison attendu";
                        }
                        else if (operateurs.Extract(ref s, ref op, affect ? CTE_OPERATEUR.__BINAIRE__ : CTE_OPERATEUR.__COMPARAISON__)) affectation.Set(WhatData.OPERATION, op);
                        else erreur = affect ? "opérateur attendu" : "opérateur de comparaison attendu";
                        break;
                    case CTE_Analyse.__UNAIRE__B: Unaire(ref s, WhatData.RIGHT_UNAIRE_B); break;
                    case CTE_Analyse.__RIGHT__B: erreur = Operande(ref s, false, ligne_); break;
                    case CTE_Analyse.__FORMAT__Rb: erreur = Format(ref s, WhatData.RIGHT_QUALIFIER_B); break;
                }
                // Each successful phase moves to the next one; any error switches to __FAULT__,
                // which the check after the loop treats as a failed parse.
                phase = erreur == null ? phase + 1 : CTE_Analyse.__FAULT__;
            }
            // A full parse with anything left besides the end marker is rejected, and the leftover
            // text is quoted without that marker.
            if (phase == CTE_Analyse.__FdT && s.Trim() != CTE_MISHELL.__FdL__.ToString()) erreur = "texte inattendu : " + s.TrimEnd(CTE_MISHELL.__FdL__);
            if (erreur != null)
            {
                // ABANDON drops the partly filled entry so the next compilation starts clean.
                affectation.Set(WhatData.ABANDON);
                return erreur;
            }
            // FINALISE returns the entry number; the caller stores it as the action's Parametre_1
            // for affectation.Apply.
            index_ = affectation.Set(WhatData.FINALISE);
            return null;
        }

        /// <summary>
        /// what_ and indexeur_ say which fields of the entry receive the variable and its optional
        /// [n].
        /// </summary>
        private string Variable(ref string s, WhatData what_, WhatData indexeur_, int ligne_)
        {
            int index = 0;
            if (s[0] != CTE_MISHELL.__PxV__) return VariableErreur(0);
            // On success TryInstallVariable consumes the name and sets index; on failure index
            // holds the error code.
            if (!variables.TryInstallVariable(ref s, ref index, ligne_, false)) return VariableErreur(index);
            affectation.Set(what_, index);
            // Only the left variable records its type, for checking the assignment later.
            if (what_ == WhatData.LEFT_VALUE) affectation.Set(WhatData.LEFT_TYPE, variables.Get_Type(index));
            // Without an opening indexer bracket the variable is complete.
            if (s[0] != CTE_MISHELL.__PxI__) return null;
            // Indexeur [n] : la fonction n de la variable (@MISH_SM4F[5]).
            int n = 0;
            s = s.Substring(1).TrimStart(' ');
            // The index must be an integer constant directly followed by the closing bracket.
            if (!MiShell_Constantes.ScanForCte(ref s, ref n) || s[0] != CTE_MISHELL.__SxI__) return "indexeur [n] incorrect";
            s = s.Substring(1);
            affectation.Set(indexeur_, n, 1);
            return null;
        }

        private string Format(ref string s, WhatData what_)
        {
            // The qualifier is optional; if the next character does not start one, nothing is
            // consumed and no error is raised.
            if (s[0] != CTE_MISHELL.__PxF__) return null;
            int index = 0;
            if (!qualifier.Extract(ref s, ref index)) return "qualificatif inconnu";
            affectation.Set(what_, index);
            return null;
        }

        /// <summary>
        /// Optional as well: the unary operator is stored only when one is found, and this phase
        /// never fails.
        /// </summary>
        private void Unaire(ref string s, WhatData what_)
        {
            int op = 0;
            if (s[0] != CTE_MISHELL.__FdL__ && operateurs.Extract(ref s, ref op, CTE_OPERATEUR.__UNAIRE__)) affectation.Set(what_, op);
        }

        /// <summary>
        /// a_ selects the fields of the first operand when true and of the second when false. A
        /// variable is tried first, then quoted text, then a number.
        /// </summary>
        private string Operande(ref string s, bool a_, int ligne_)
        {
            if (s[0] == CTE_MISHELL.__PxV__)
                return Variable(ref s, a_ ? WhatData.RIGHT_VA_IS_VAR : WhatData.RIGHT_VB_IS_VAR, a_ ? WhatData.RIGHT_INDEXEUR_A : WhatData.RIGHT_INDEXEUR_B, ligne_);
            if (s[0] == CTE_MISHELL.__PxS__)
            {
                string texte = string.Empty;
                if (!MiShell_Constantes.ScanForCteTxt(ref s, ref texte)) return "guillemet de fin absent";
                affectation.Set(a_ ? WhatData.RIGHT_VA_IS_TXT : WhatData.RIGHT_VB_IS_TXT, texte);
                return null;
            }
            int entier = 0, what = 0;
            float flottant = 0F;
            if (!MiShell_Constantes.ScanForCte_IntOrFloat(ref s, ref entier, ref flottant, ref what)) return "opérande attendu";
            // The scanner reports kind 2 for a float; any other kind is stored as an integer.
            if (what == 2) affectation.Set(a_ ? WhatData.RIGHT_VA_IS_FLOAT : WhatData.RIGHT_VB_IS_FLOAT, flottant);
            else affectation.Set(a_ ? WhatData.RIGHT_VA_IS_INT : WhatData.RIGHT_VB_IS_INT, entier);
            return null;
        }

        /// <summary>
        /// Remplace chaque [@nom] ou [@nom.format] par la valeur de la variable. Vrai si le texte a
        /// changé.
        /// </summary>
        internal bool Substitute(ref string texte_)
        {
            // Capped at 100 replacements, so a value that contains another [@...] reference cannot
            // keep the loop running forever.
            bool change = false;
            for (int garde = 0; garde < 100 && MiShell_Decoder.CheckForSubstitution(texte_); garde++)
            {
                int debut = texte_.IndexOf(CTE_MISHELL.__PxI__);
                // The closing bracket is searched from the opening one, so a ']' earlier in the
                // text is ignored.
                int fin = texte_.IndexOf(CTE_MISHELL.__SxI__, debut);
                string nom = string.Empty, format = string.Empty;
                // Takes the text inside the first bracket pair; FindQualifier then splits it, from
                // the variable prefix on, into a name and a format.
                string modele = texte_.Substring(debut + 1, fin - debut - 1).Trim();
                MiShell_Decoder.FindQualifier(modele.Substring(modele.IndexOf(CTE_MISHELL.__PxV__)), ref nom, ref format);
                // Rebuilds the text around the value; a value that itself holds brackets is
                // scanned again on the next pass.
                texte_ = texte_.Substring(0, debut) + ValeurTexte(nom, format) + texte_.Substring(fin + 1);
                change = true;
            }
            return change;
        }

        /// <summary>
        /// Returns "???" when the name is unknown.
        /// </summary>
        private string ValeurTexte(string nom_, string format_)
        {
            int entier = 0, index = 0;
            // The name is rebuilt with its prefix and the end marker because TryInstallVariable
            // scans it the way it scans script text.
            string texte = string.Empty, nom = CTE_MISHELL.__PxV__ + nom_ + CTE_MISHELL.__FdL__;
            object valeur = null;
            if (!variables.Get_Value(nom_, ref entier, ref texte) || !variables.TryInstallVariable(ref nom, ref index, 0, false)) return "???";
            variables.Read(index, ref valeur);
            // Floats are written with the invariant culture, so the decimal separator is always a
            // dot.
            if (valeur is float f) valeur = f.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(format_)) return Convert.ToString(valeur);
            string dotnet = MiShell_Decoder.Extract_ToStringFormat(format_);
            // A format starting with 'S' gives an alignment: "S8" becomes "{0,8}", right-aligning
            // the value in 8 characters.
            if (dotnet[0] == 'S') return string.Format("{0," + dotnet.Substring(1) + "}", valeur);
            // Other formats apply only to integers; any other value is written unformatted.
            if (!(valeur is int n)) return Convert.ToString(valeur);
            if (dotnet != "?") return n.ToString(dotnet);
            // "?" means the format names a MiShell_Qualifier qualifier, which is applied to the
            // integer instead of a .NET format.
            return Convert.ToString(qualifier.ApplyRightQualifier(n, qualifier.GetIndex(format_)));
        }

        /// <summary>
        /// Le gestionnaire des réglages "Nom = Valeur" : Port, Driver.
        /// </summary>
        internal bool Setting(string setting_)
        {
            // The name is the text before the first '=', trimmed and lower-cased; without '=' the
            // value is empty.
            int egal = setting_.IndexOf('=');
            string nom = (egal == -1 ? setting_ : setting_.Substring(0, egal)).Trim().ToLower();
            string valeur = egal == -1 ? string.Empty : setting_.Substring(egal + 1).Trim();
            switch (nom)
            {
                // Opens the port in settings mode, so the toolbar list follows and a failure
                // raises the prompt.
                case "port": return OpenPort(valeur, true);
                case "driver":
                    com.DriverMidi = valeur;
                    // The driver is set and read back; "Unknow" means com did not accept it.
                    if (com.DriverMidi != "Unknow") return true;
                    journal.Write("Driver inconnu : " + valeur);
                    return false;
                // Accepted and ignored.
                case "mish_info": return true;
            }
            journal.Write("Réglage inconnu : " + setting_);
            return false;
        }
    }
}
