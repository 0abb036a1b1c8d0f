/*
 * Holds fixed interface values: two margins, a four-step margin setting, two folder image values
 * and a delay.
 */
namespace DaldeTia.MiShell_2020
{
    static class CTE_IHM
    {
        public const int __NUMBER_MARGE__ = 1110;
        public const int __ANIMVIEW_MARGE__ = 291;
        public const int __MARGE_SETTING_IS_NONE__ = 0;
        public const int __MARGE_SETTING_IS_NUMBER__ = 1;
        public const int __MARGE_SETTING_IS_VIEW__ = 2;
        /// <summary>
        /// Equals the number setting OR the view setting (1 | 2 = 3).
        /// </summary>
        public const int __MARGE_SETTING_IS_ALL__ = 3;
        public const int __IMG_CLOSEFOLDER__ = 0;
        public const int __IMG_OPENFOLDER__ = 1;
        public const int __DELAIS_RETARD__ = 1000;
    }
}
