/*
 * Operator kind codes; __COMPARAISON__ here is 5240, not CTE_Analyse's 1351.
 */
namespace DaldeTia.MiShell_2020
{
    static class CTE_OPERATEUR
    {
        public const int __UNAIRE__ = 17784;
        public const int __BINAIRE__ = 22644;
        public const int __COMPARAISON__ = 5240;
    }
}
