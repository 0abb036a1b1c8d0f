namespace DaldeTia.MiShell_2020.Mishell_Indexeurs
{
    /// <summary>
    /// Indexer of a variable, as in @MISH_SM4F[5]: the index picks a function of the variable.
    /// Apply is the function that MiShell_Affectation's __ApplyIndexeur delegate calls.
    /// </summary>
    public class MiShell_Indexeurs
    {
        /// <summary>
        /// The "no indexer" marker.
        /// </summary>
        private const int DefaultIndexeur = -1;
        public static int DefaultValue { get { return DefaultIndexeur; } }

        private readonly MiShell_Variable Variables;
        private readonly MiShell_Function_SM4F FonctionSM4F;

        public MiShell_Indexeurs(MiShell_Variable variables_, MiShell_Function_SM4F sm4f_)
        {
            Variables = variables_;
            FonctionSM4F = sm4f_;
        }

        /// <summary>
        /// Only a function variable (@MISH_SM4F) takes an indexer: its value is function number
        /// indexeur_ of MiShell_Function_SM4F. Anything else gives DONTAPPLY.
        /// </summary>
        public bool Apply(int ref_fonction, int indexeur_, int gamme_, ref int type_, ref object retour_)
        {
            object valeur = null;
            type_ = CTE_Erreur.DONTAPPLY;
            if (gamme_ <= 0 || Variables.Read(ref_fonction, ref valeur) != CTE_Variable.__t_function__) return false;
            retour_ = FonctionSM4F.Get(indexeur_, ref type_);
            return type_ != CTE_Erreur.DONTAPPLY;
        }
    }
}
