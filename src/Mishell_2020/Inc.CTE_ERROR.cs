using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
    static class CTE_ERROR
    {
        /// <summary>
        /// The values are written in hex with their decimal form alongside. Two values adjacent in
        /// the list need not be adjacent in decimal: 0x19631129 is 425922857, but 0x19631130 is
        /// 425922864.
        /// </summary>
        public const int _ERR_VAR_MISHNOTALLOWED__ = 0x19631127; // = 425922855 = Nom de variable non utilisable.
        public const int _ERR_VAR_OUTOFNBCAR__ = 0x19631128; // = 425922856 = Variable = trop de caractères
        public const int _ERR_VAR_NAMEISMISSING__ = 0x19631129; // = 425922857 = Variable non guillemets après Set ou Display
        public const int _ERR_VAR_OUTOFSPEC__ = 0x19631130; // = 425922864 = Namespace réservé à Msh2021 
        public const int _ERR_VAR_NAMEINVALID_ = 0x19631201; // = 425923073 = L'identifiant de variable utilise des caractères non autorisés
        public const int _ERR_VAR_FIRSTISDIGIT_ = 0x19631202; // = 425923074 = Le premier caractère du nom de variable ne peut pas être numérique.
        /// <summary>
        /// Zero stays apart from the error codes above, which are all large and positive.
        /// </summary>
        public const int _ERR_NOT_DEFINED__ = 0;
    }
}
