using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
    static class CTE_JOURNAL
    {
        /// <summary>
        /// Journal line limit.
        /// </summary>
        public const int __JNL_MAX_LIGNE__ = 8000;
        /// <summary>
        /// The save sources are 0x10, 0x20 and 0x30. Each one pairs with the OK and NOK result
        /// codes below that carry the same abbreviation.
        /// </summary>
        public const int __JNL_SAVE_FROMCONTEXT__ = 0x10;
        public const int __JNL_SAVE_FROMDIRECTIVE__ = 0x20;
        public const int __JNL_SAVE_FROMAUTOSAVE__ = 0x30;
        public const int __JNL_sfCO_OK__ = 0x9852;// valeur de value2 : journal save from context avec succès
        public const int __JNL_sfCO_NOK__ = 0x9853;// valeur de value2 : journal save from context en erreur
        public const int __JNL_sfDI_OK__ = 0x9854;// valeur de value2 : journal save from directive avec succès
        public const int __JNL_sfDI_NOK__ = 0x9855;// valeur de value2 : journal save from directive en erreur
        public const int __JNL_sfAU_OK__ = 0x9856;// valeur de value2 : journal save automatique avec succès
        public const int __JNL_sfAU_NOK__ = 0x9857;// valeur de value2 : journal save automatique en erreur
        /// <summary>
        /// These follow straight after the save results (0x9852 to 0x9857), so each code in this
        /// group stays unique.
        /// </summary>
        public const int __JNL_GET_SAVEFILE__ = 0x9858;
        public const int __JNL_SET_SAVEFILE__ = 0x9859;
    }
}
