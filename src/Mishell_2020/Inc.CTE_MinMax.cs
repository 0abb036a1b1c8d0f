/*
 * Holds one upper bound, __DELAY_MAX__, which is 900000 in decimal.
 */
using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
    static class CTE_MinMax
    {
        public const int __DELAY_MAX__ = 0x0DBBA0;
    }
}
