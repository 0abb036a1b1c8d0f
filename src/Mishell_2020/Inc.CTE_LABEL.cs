/*
 * Status codes for a label lookup: zero for defined, negatives otherwise.
 */
using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
    static class CTE_LABEL
    {
        public const int __LABEL_IS_DEFINE__ = 0;
        public const int __ALREADY_DEFINE__ = -2;
        public const int __NOT_EXIST__ = -1;
    }
}
