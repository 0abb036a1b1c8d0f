/*
 * Three type codes, 0xA1, 0xB1 and 0xC1, spaced sixteen apart.
 */
namespace DaldeTia.MiShell_2020
{
    static class CTE_TYPEmn
    {
        public const int __INT__ = 161;
        public const int __STRING__ = 177;
        public const int __FLOAT__ = 193;
    }
}
