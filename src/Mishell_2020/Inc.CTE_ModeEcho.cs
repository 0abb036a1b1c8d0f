/*
 * Four echo modes as consecutive values 4128 to 4131, that is 0x1020 to 0x1023.
 */
using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
    static class CTE_ModeEcho
    {
        public const int __EchoIs_ON__ = 4128;
        public const int __EchoIs_OFF__ = 4129;
        public const int __EchoIs_REP__ = 4130;
        public const int __EchoIs_ERR__ = 4131;
    }
}
