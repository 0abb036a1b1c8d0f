using System;

namespace DaldeTia.MiShell_2020
{
    static class CTE_Variable
    {
        // Pour les id_variables+. Ici, connus en dur dans l'interpréteur
        public const int __v_REPVAL__ = 1;
        public const int __v_CALLRETURN__ = 2;
        public const int __v_VARisTIME__ = 7;
        public const int __v_VARisDATE__ = 8;
        public const int __v_INPUT__ = 9;
        public const int __v_COUNT__ = 10;
        public const int __v_RPEC__ = 11;
        public const int __v_PORTUSED__ = 12;
        public const int __v_RPVERB__ = 13;
        public const int __v_PATH__ = 14;
        public const int __v_MISHELLVAR__ = 15;
        public const int __v_MISHELLDWNFILE__ = 16;
        public const int __v_MICOM_STATUS__ = 17;
        public const int __v_MICOM_RESPONSE__ = 18;
        public const int __v_MICOM_CMDE__ = 19;
        public const int __v_MICOM_XETAT__ = 20; // renvoi la dernière valeur de l'etat exchange reçu
        public const int __v_MICOM_DETAILCR__ = 21;
        public const int __v_JNL_SAVE_FILE__ = 22;
        public const int __v_SCRIPTPATH__ = 23;
        public const int __v_INPUT_TEXT__ = 24;
        public const int __v_VERSION__ = 25;
        public const int __v_SM4F__ = 26;
        public const int __v_LISTCOM__ = 27;
        public const int __v_INFO__ = 28;
        public const int __v_VarGlobal__ = 29;

        // Notions des Types de Variables
        public const int __t_unknown__ = 0;
        public const int __t_none__ = 1;
        public const int __t_integer__ = 2; // __v_INTEGER_PROTOTYPE__
        public const int __t_string__ = 3; // __v_TEXTE_PROTOTYPE__
        public const int __t_liste__ = 4; // __v_LISTE_TEXTE_PROTOTYPE__
        public const int __t_timer__ = 5; // __v_TIMER_TYPE__
        public const int __t_hour__ = 6; // __v_HEURE_TYPE__
        public const int __t_date__ = 7; // __v_DATE_TYPE__
        public const int __t_conf__ = 8; // __v_CONFIGURATION_TYPE__
        public const int __t_float__ = 9; // __v_FLOAT_PROTOTYPE__
        public const int __t_variable__ = 10;
        public const int __t_error__ = 11;
        public const int __t_function__ = 12;

        // Type de VarGlobal, s'ajoutant à la notion de type de variable
        public const int __gv_user__ = 1; // VarGlobal l'est par l'utilisateur
        public const int __gv_system__ = 2; // VarGlobal l'est par le système 

        // Pour le paramétrage de la taille des noms des varaiables CALL-ING
        public const int __VarMAXLEN__ = 25;
        public const int __MAXTIMER__ = 6;

        // Pour renvoyer l'information (dans la liste des Variable.cs)
        public const int __Not_FOUND__ = -1;
        public const int __Not_Allowed__ = -2;

        /// <summary>
        /// This is the name paired with __v_COUNT__ (10), so keep the two in step.
        /// </summary>
        public const string _str_count__ = "count";//__v_COUNT__

    }
}
