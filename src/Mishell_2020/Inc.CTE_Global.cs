using DaldeTia.MiShell_CaractereSet;
using DaldeTia.Mishell_OperateurAndType;

namespace DaldeTia.MiShell_2020
{
    /// <summary>
    /// Statement kinds given to MiShell_Affectation.Set(INITIALISATION), and the block codes it
    /// returns for them. The block codes are negative, so they never equal an element count.
    /// </summary>
    static class CTE_Global
    {
        public const int WORD_AFFECT = CTE_Analyse.__AFFECTATION__;
        public const int WORD_COMPAR = CTE_Analyse.__COMPARAISON__;
        public const int CONTROLBLOCK = -2;
        public const int TESTBLOCK = -3;
    }

    /// <summary>
    /// Operand type codes, the ones MiShell_Variable.Read/Write and MiShell_OperateurAndType use.
    /// </summary>
    static class CTE_Elementaire
    {
        public const int __TYPE_INT = CTE_Variable.__t_integer__;
        public const int __TYPE_TXT = CTE_Variable.__t_string__;
        public const int __TYPE_FLOAT = CTE_Variable.__t_float__;
        public const int __TYPE_VAR = CTE_Variable.__t_variable__;
        /// <summary>
        /// A type that MiShell_Variable.Read never returns.
        /// </summary>
        public const int __TYPE_INVC = -1;
    }

    static class CTE_Erreur
    {
        public const int NEVER_TYPE = CTE_Variable.__t_none__;
        public const int DONTCHECK = CTE_Variable.__t_unknown__;
        public const int DONTAFFECT = CTE_Variable.__t_error__;
        public const int DONTAPPLY = CTE_Variable.__t_error__;
    }

    /// <summary>
    /// The two modes of MiShell_OperateurAndType.Apply.
    /// </summary>
    static class CTE_Operateur
    {
        public const int __UNAIRE = MiShell_OperateurAndType.__UNARY_OP__;
        public const int __COMPARE = MiShell_OperateurAndType.__BINARY_OP__;
    }

    /// <summary>
    /// The read and write modes of MiShell_Qualifier.Apply.
    /// </summary>
    static class CTE_Qualifier
    {
        public const int __QUALIFY = (int)MiShell_CharSet.wtd.RIGHT;
        public const int __ASSIGN_IF_FLAG = (int)MiShell_CharSet.wtd.LEFT;
    }

    /// <summary>
    /// List positions of the built-in variables MISH_Time and MISH_Date in MiShell_Variable.
    /// </summary>
    static class MiShell_Variables
    {
        public const int Idx_ValTime = CTE_Variable.__v_VARisTIME__;
        public const int Idx_ValDate = CTE_Variable.__v_VARisDATE__;
    }
}
