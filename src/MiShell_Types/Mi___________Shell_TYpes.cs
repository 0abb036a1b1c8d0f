/*
 * Holds an int, a text and an int type code; Init resets them to zero and empty.
 */
namespace DaldeTia.MiShell_Types
{
    public class Mi___________Shell_TYpes
    {
        public int Cte_Int;
        public string Cte_Txt;
        public int Cte_Typ;

        public void Init()
        {
            this.Cte_Int = 0;
            this.Cte_Typ = 0;
            this.Cte_Txt = string.Empty;
        }
    }
}
