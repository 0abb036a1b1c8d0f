/*
 * Side codes for a qualifier; __LEFT__ is 54, unlike CTE_Analyse.__LEFT__ (256).
 */
namespace DaldeTia.MiShell_2020
{
    static class CTE_QUALIFIER
    {

        public const int __RIGHT__ = 149;
        public const int __LEFT__ = 54;
    }
}
