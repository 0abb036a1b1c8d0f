/*
 * Lists the character classes an analyser can report, as one enum.
 */
using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
    public static class CTE_CHAR
    {
        //-----------------
        // Analyseur:
        //-----------------
        public enum WhichOne
        {
            /// <summary>
            /// Values count from 0 here to 11 at _IsOther in declaration order, so reordering the
            /// members changes them.
            /// </summary>
            _IsAffectation,
            _IsDigit,
            _IsSpace,
            _IsVariable,
            _IsDirective,
            _IsQualifieur,
            _IsIndexeur,
            _IsString,
            _IsFdL,
            _IsOperateur,
            _IsOpUnaire,
            _IsOther
        }
    }
}
