using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
    /// <summary>
    /// Parser constants. The phase codes and the STORE markers form one numbered run, from 256 to
    /// 271.
    /// </summary>
    public static class CTE_Analyse
    {
        /// <summary>
        /// Members take implicit values starting at 0. Inserting a member shifts every later value.
        /// Keep "last" at the end, because its value equals the number of real members.
        /// </summary>
        public enum WhatData : int
        {
            INITIALISATION,
            EXTRAINFO,
            LEFT_VALUE, LEFT_TYPE, LEFT_QUALIFIER, LEFT_INDEXEUR,
            RIGHT_UNAIRE_A, RIGHT_QUALIFIER_A, RIGHT_INDEXEUR_A, RIGHT_VA_IS_INT, RIGHT_VA_IS_FLOAT, RIGHT_VA_IS_TXT, RIGHT_VA_IS_VAR,
            RIGHT_UNAIRE_B, RIGHT_QUALIFIER_B, RIGHT_INDEXEUR_B, RIGHT_VB_IS_INT, RIGHT_VB_IS_FLOAT, RIGHT_VB_IS_TXT, RIGHT_VB_IS_VAR,
            OPERATION,
            ABANDON, FINALISE,
            last,
        }


        /// <summary>
        /// These two result kinds must stay distinct from __ERREUR_ANALYSE__ (-1), so a caller can
        /// tell a failed analysis from either kind.
        /// </summary>
        public const int __COMPARAISON__ = 1351;
        public const int __AFFECTATION__ = 2385;
        public const int __ERREUR_ANALYSE__ = -1;


        // === L'ordre des phases DOIT être respecté sinon le moteur va renvoyer n'importe quoi
        public const int __PREAMBULE__ = 511;// l'extraction des tokens
        /// <summary>
        /// The phases run from 256 to 267 in the order they are processed. __PREAMBULE__ (511) lies
        /// outside this run.
        /// </summary>
        public const int __LEFT__ = 256;

        public const int __FORMAT__L = 257;
        public const int __EGAL__ = 258;

        public const int __UNAIRE__A = 259;
        public const int __RIGHT__A = 260;
        public const int __FORMAT__Ra = 261;

        public const int __OPERATEUR = 262;

        public const int __UNAIRE__B = 263;
        public const int __RIGHT__B = 264;
        public const int __FORMAT__Rb = 265;

        public const int __FdT = 266;
        public const int __FAULT__ = 267;


        // Ces constantes indiquent à STORE que la valeur devra être débarrassée
        // de ses guillemets ou de ses crochets
        public const int __CONSTANTE__A = 268;
        /// <summary>
        /// These continue the phase numbering (268 to 271), so they never collide with a phase
        /// code.
        /// </summary>
        public const int __CONSTANTE__B = 269;
        public const int __CONSTANTE__ATXT = 270;
        public const int __CONSTANTE__BTXT = 271;
    }
}
