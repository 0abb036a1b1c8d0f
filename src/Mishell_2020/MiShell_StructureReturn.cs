using System.Collections.Generic;


namespace DaldeTia.MiShell_2020
{
   internal class Mishell_StructureReturn
    {
        internal List<int> Stack;   //pour les sous routines une piles
        internal Mishell_StructureReturn() => Stack = new List<int>();
        
		/// <summary>
		/// Used as a LIFO of return addresses for $call/$return.
		/// </summary>
		internal void Reset() => Stack.Clear();
		
		/// <summary>
		/// vrai si la pile est vide
		/// </summary>
		internal bool IsEmpty => Stack.Count == 0;         
		 

		 internal void Push(int value) => Stack.Add(value);
		 
		 internal int Pop()
		 {
		 	// Popping an empty stack returns -1 instead of throwing.
		 	int tmp=-1;
		 	if (!IsEmpty)
		 	{
		 		int t=Stack.Count-1;
		 		tmp=Stack[t];
		 		Stack.RemoveAt(t);
		 	}
		 	return tmp;
		 	
		 }
   }
}
