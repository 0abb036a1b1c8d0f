/*
 * Keeps a last-in, first-out list of records, each holding a script name, a start text and an
 * integer return position. Push appends to the end of the list and Pop removes from the end, so
 * the record pushed last comes back first. Reset empties the list.
 */
using System;
using System.Collections.Generic;


namespace DaldeTia.MiShell_2020
{

   #region  Debug_on_reste_zen      

   public class Mishell_StackScript
   {
      //======================

      List<Element_Script_Info> Stack;
      Element_Script_Info Elt;

      public Mishell_StackScript()
      {
         Stack = new List<Element_Script_Info>();
      }

      #region elt_struct

      public struct Element_Script_Info
      {
         /// <summary>
         /// Les éléments ajoutés sont de type nom de script + position du SCRIPT CALL + position retour dans le script principal
         /// </summary>
         public String Name;
         public String Start;
         public Int32 Retour;

         public Element_Script_Info(String name, String start, Int32 retour)
         {
            this.Name = name;
            this.Start = start;
            this.Retour = retour;
         }
      }
      #endregion //elt_struct


      public void Reset() { Stack.Clear(); }
      public bool IsEmpty { get { return (Stack.Count == 0); } }
      public void Push(string name, string start, Int32 retour) { Stack.Add(new Element_Script_Info(name, start, retour)); }

      /// <summary>
      /// Returns false and leaves the three arguments unchanged when the list is empty; otherwise
      /// it copies the last record into them through the Elt field and removes it.
      /// </summary>
      public bool Pop(ref string name, ref string start, ref Int32 retour)
      {

         if (this.IsEmpty) return (false);

         Int32 Item = Stack.Count - 1;
         Elt = Stack[Item];
         Stack.RemoveAt(Item);
         name = Elt.Name;
         start = Elt.Start;
         retour = Elt.Retour;

         return (true);

      }



      //=============
   }
   #endregion


}
