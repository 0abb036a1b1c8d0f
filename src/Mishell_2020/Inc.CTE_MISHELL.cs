/*
 * Gathers the shell's shared constants: analysis-set states, the special characters of script
 * syntax, message-window codes, compile sources and callers, pause and download return codes, and
 * argument flags. Every value is a compile-time const, so C# copies it into each caller when that
 * caller is built. Several groups reuse numbers that other groups or classes also use, so a value
 * only has meaning together with its group.
 */
namespace DaldeTia.MiShell_2020
{
    static class CTE_MISHELL
    {
        // Etat des Sets d'Analyse
        public const int __VariableSet__ = 4097;
        /// <summary>
        /// The set states run on from __VariableSet__ (4097) to __LabelSet__ (4104), that is 0x1001
        /// to 0x1008.
        /// </summary>
        public const int __DigitSet__ = 4098;
        public const int __CharSetUpper__ = 4099;
        public const int __CharSetLower__ = 4100;
        public const int __CharPrefixFormat__ = 4101;
        public const int __CharSetHexa__ = 4102;
        public const int __CharSetOperateur__ = 4103;
        public const int __LabelSet__ = 4104;

        // Caractères spéciaux de référence
        public const char __FdL__ = '~';
        public const char __PxV__ = '@';
        public const char __PxF__ = '.';
        /// <summary>
        /// __PxI__ and __SxI__ are the opening and closing square brackets of one pair.
        /// </summary>
        public const char __PxI__ = '[';
        public const char __SxI__ = ']';
        public const char __PxS__ = '"';
        public const int __MaxListeElt__ = 25;


        // Fenêtre message - En provenance du CmdStart ou du bouton run (debug ou run)
        // Les valeurs de ces constantes sont utilisées en retour par le l'IHM
        public const int __ERR_COMPIL_ON_START__ = 1;
        public const int __WARNING_NO_SCRIPT__ = 2;
        public const int __OPENFILE_CONFIRM__ = 3;
        public const int __INCLUDESCRIPT_CONFIRM__ = 4;
        public const int __SCRIPTFILE_NOTEXIST__ = 5;
        public const int __SCRIPT_NOTSAVE__ = 6;
        public const int __SAVEERROR__ = 7;
        public const int __LOADERROR__ = 8;
        public const int __RTF_FILE__ = 9;
        public const int __PORT_NOT_COMPATIBLE__ = 10;
        public const int __DOWNLOADFILE_CONFIRM__ = 11;
        public const int __NO_PORT_EXIST__ = 12;
        public const int __JOURNAL_SAVE_FAILED__ = 13;
        /// <summary>
        /// After the contiguous codes 1 to 13, the values jump to multiples of 17: 17, 34, 51, 68
        /// and 85.
        /// </summary>
        public const int __script_compile_and_run__ = 17;
        public const int __script_load__ = 34;
        public const int __breakpoint__ = 51;
        public const int __From_UserCompile__ = 68;
        public const int __From_ClickOnContinue__ = 85;

        /// <summary>
        /// 0x78AD is 30893 and 0xDFA2 is 57250.
        /// </summary>
        public const int __START_BEGIN__ = 0x78AD;
        public const int __START_LABEL__ = 0xDFA2;

        /// <summary>
        /// False marks a compilation error and true marks success.
        /// </summary>
        public const bool __Erreur_Compilation__ = false;
        public const bool __NoErreur__ = true;

        // Origine de l'appel au compilateur
        internal const int __FROM_D_RUN__ = 39493;
        /// <summary>
        /// With __FROM_D_RUN__, the caller codes run consecutively from 39493 to 39498.
        /// </summary>
        internal const int __FROM_STARTUP__ = 39494;
        internal const int __FROM_OPEN__ = 39495;
        internal const int __FROM_D_LOAD__ = 39496;
        internal const int __FROM_CMDESTART__ = 39497;
        internal const int __FROM_D_START__ = 39498;

        // Provenance du script pour la compilation
        public const int __COMPIL_FROM_SCRIPT__ = 0;
        public const int __COMPIL_FROM_INPUTZONE__ = 1;
        public const int __COMPIL_FROM_INTERNAL__ = 2;

        // Retour du CtrlSetting
        public const int __CLICK_ON_PAUSE__ = 2385;
        /// <summary>
        /// The group starts at 2385, which CTE_Analyse.__AFFECTATION__ also uses, so these values
        /// only have meaning within this group.
        /// </summary>
        public const int __CLICK_ON_CONTINUE__ = 2386;
        public const int __PAUSE_IS_FORCED__ = 2387;

        // Source de PrepareSaveOnDuty
        public const int __FOR_CONTEXTMENU__ = 1;
        public const int __FOR_JOURNALMENU__ = 2;
        public const int __FOR_MAINMENU__ = 3;

        // Valeur dans DwldPossible()
        public const int __DWLD_EMPTY__ = 532;
        /// <summary>
        /// The download results run from 532 to 537 without gaps.
        /// </summary>
        public const int __DWLD_ASKGUI__ = 533;
        public const int __DWLD_FILEFAILED__ = 534;
        public const int __DWLD_NOEXT__ = 535;
        public const int __DWLD_ISOK__ = 536;
        public const int __DWLD_OPTFAILED__ = 537;

        /// <summary>
        /// Equals -1963, outside the positive __DWLD_ range.
        /// </summary>
        public const int __DWLB_FILENOTEXIST__ = -0x7AB;


        // Théorique mais utile car on peut initialiser à None le champ LineNumber de la classe Instructions 
        internal const int __NO_LINE_NUMBER__ = -1;

        /// <summary>
        /// __RETURN_NO_PARAM__ shares 0 with __ARGUMENT_IS_INTEGER__, so a zero only has meaning
        /// within its own group.
        /// </summary>
        internal const int __RETURN_NO_PARAM__ = 0;
        internal const int __RETURN_WITH_PARAM__ = 255;
        internal const int __ARGUMENT_IS_VARIABLE__ = 256;
        internal const int __ARGUMENT_IS_INTEGER__ = 0;
    }
}
