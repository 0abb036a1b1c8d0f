/*
 * Holds up to 20 integer addresses parsed from a space-separated string, with -1 marking unused
 * slots, plus a public cursor Rang that callers move and that Reset puts back to the start.
 * Setting fills slots in order; All lists them as two-digit text up to the first -1, for example
 * "05 12 ".
 */
using System;


namespace DaldeTia.MiShell_2020
{
    public class MiShell_ListeAdresse
    {
		private const int Max = 20;

		 private int[] Liste_Adresse;
		
		 public int Rang;
		 public int Next {
		 	get { if (Rang<Max) return Liste_Adresse[Rang+1]; else return -1; }
		 	set {}}

		 public int Adresse {
		 	get { return Liste_Adresse[Rang]; }
		 }

		public string AdresseTxt  {
		 	get { return Liste_Adresse[Rang].ToString("D2"); }
		 }

		public bool IsFirst {
			get {return Rang==0;}
		}

		public void Reset() {
			this.Rang = 0;
		}
		
		 private void Clear() {
		 	for (int i=0;i<Max;i++) Liste_Adresse[i]=-1;
		 }
		 
		public MiShell_ListeAdresse() {
			Liste_Adresse=new int[Max];
			Clear();
			Reset();
		}
		
		 
		public bool Setting(string _lesAdresses) {
			Clear();
			
			char[] delimitard= {' '};
			string[] t=_lesAdresses.Split(delimitard,StringSplitOptions.RemoveEmptyEntries);
			int i = 0;
			int adr=0;
			// Only fewer than 20 tokens are accepted; otherwise false is returned with the list
			// already cleared.
			if (t.Length<Max) {
				foreach(string x in t){
					// Stops at the first token Get_Num rejects, returning false with the earlier
					// slots already filled.
					if (!MiShell_Decoder.Get_Num(x,ref adr,0x3F,0)) return false;
					Liste_Adresse[i]  = adr;i++;
				}
			return true;
			} else return false;
		}
		
		public string All {
			get{
				string t="";
				foreach (int e in Liste_Adresse)
				{
					if (e != -1)
					{
						t = t+e.ToString("D2")+" ";
						
					} else {return t;}
				}
				return  t;
			}
		}
		 
    }
}
