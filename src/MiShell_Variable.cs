/*
 * Keeps a shell's variable table: a list of named entries that starts with 30 built-in "MISH_"
 * variables at positions 0 to 29, followed by user variables added as scripts name them.
 * TryInstallVariable parses a "@name" token and passes the name to Add_VarUser, which returns the
 * existing position or appends a new untyped entry. That position is the handle that Read, Write,
 * Get_Value and Set_Value all take. Several positions are hard-coded (10 Count, 12 PortUsed, 15
 * MiShellEnvVar, 28 Info), so the install order matters. Timers keep their reference instants in a
 * shared array, and writes to Info or PortUsed call the delegate registered through Set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DaldeTia.MiShell_CaractereSet;


/// <summary>
/// An entry's list position is its identity; Groupe 2 marks built-ins and Groupe 1 user variables,
/// and the type codes handled are 0 undefined, 2 integer, 3 string, 4 constant string, 5 timer, 6
/// time, 7 date, 9 float and 11 error.
/// </summary>
public class MiShell_Variable
{
  //================================================================================CLASSE VARIABLE
  protected int Index_Liste;
  /// <summary>
  /// Longest accepted name: TryInstallVariable fails on the 26th name character, and Add_VarUser
  /// rejects longer names with the same code.
  /// </summary>
  private const int __MAXLEN__ = 25;
  /// <summary>
  /// A variable's position in this list is its handle; positions 0 to 29 belong to the built-ins
  /// installed by Install_VarMiShell.
  /// </summary>
  protected List<Elt> Liste;
  protected bool f_VarIsMishell;
  /// <summary>
  /// Scratch reference to the entry most recently created by either add method.
  /// </summary>
  protected Elt elt_;
  //================================================================================CLASSE VARIABLE
  private MiShell_CharSet VariableChar;
  //================================================================================CLASSE VARIABLE
  private DateTime[] Tab_ReFTime;
  //--------------------------------------------------------------------------------CLASSE VARIABLE
  //================================================================================CLASSE VARIABLE

  //==============================================================================DELEGUER
  private __Setting Dlg_Setting;
  /// <summary>
  /// Receives a text line, "Port = &lt;text&gt;" or "MISH_Info = &lt;n&gt;", from Write; its bool
  /// result is ignored.
  /// </summary>
  public delegate bool __Setting(string setting_);
  //--------------------------------------------------------------------------------DELEGUER
  public void Set(__Setting ptrfn_)
  {
    // Must be called before any Write to Info or PortUsed, because Write invokes the delegate
    // directly.
    Dlg_Setting = ptrfn_;
  }
  //--------------------------------------------------------------------------------DELEGUER
  //==============================================================================DELEGUER
  //==============================================================================CONSTRUCTEUR
  public MiShell_Variable()
  {
    // This set decides which characters may form a name during TryInstallVariable.
    VariableChar = new MiShell_CharSet(4097);
    // One reference instant per timer number; Set_Value and Get_Value accept numbers 1 to 5, so
    // slot 0 is not used.
    Tab_ReFTime = new DateTime[6];
    Liste = new List<Elt>();
    Index_Liste = -1;
    f_VarIsMishell = false;
    // Built-ins are installed first so they take positions 0 to 29, which the hard-coded indexes
    // elsewhere depend on.
    Install_VarMiShell();
  }
//-------------------------------------------------------------------------------CONSTRUCTEUR
//================================================================================CLASSE LISTE_VARIABLE
  private int Count
  {
    get { return Liste.Count; }
  }
  //--------------------------------------------------------------------------------METHODE
  bool Checked(int idx_)
  {
    // Accepts 1 to Count-1, so position 0 (MISH_First) fails here and Read, Write and Get_Type
    // report it as 11.
    return (idx_ > 0) & (idx_ < Count);
  }
  //--------------------------------------------------------------------------------METHODE

  //--------------------------------------------------------------------------------METHODE
  void Install_VarMiShell()
  {
  //@First @RepVal @CallReturn @Timer1 @Timer2 @Timer3 @Timer4 @Time @Date
    Add_VarMiShell("First",2,1);
    Add_VarMiShell("RepVal",2,1);
    Add_VarMiShell("CallReturn",2,2);
    Add_VarMiShell("Timer1",5,1);
    Add_VarMiShell("Timer2",5,1);
    Add_VarMiShell("Timer3",5,1);
    Add_VarMiShell("Timer4",5,1);
    Add_VarMiShell("Time",6,1);
    Add_VarMiShell("Date",7,1);
  //@Input @Count @rpExitCode @PortUsed @rpVerb @MiShellPath @MiShellEnvVar @DownLoadFile
  //@MiComStatus @MiComResponse @MiComCmde @MiComXEtat @MiComDetailCr @JnlSaveFile @ScriptPath
  //@InText @Version
    Add_VarMiShell("Input",2,9);
    // From Input onward, the third argument equals the entry's list position (Input 9, Count 10,
    // and so on); it is kept only as the entry's line reference.
    Add_VarMiShell("Count",2,10);
    Add_VarMiShell("rpExitCode",2,11);
    Add_VarMiShell("PortUsed",3,12);
    Add_VarMiShell("rpVerb",3,13);
    Add_VarMiShell("MiShellPath",3,14);
    Add_VarMiShell("MiShellEnvVar",3,15);
    Add_VarMiShell("DownLoadFile",3,16);
    Add_VarMiShell("MiComStatus",2,17);
    Add_VarMiShell("MiComResponse",3,18);
    Add_VarMiShell("MiComCmde",3,19);
    Add_VarMiShell("MiComXEtat",2,20);
    Add_VarMiShell("MiComDetailCr",2,21);
    Add_VarMiShell("JnlSaveFile",3,22);
    Add_VarMiShell("ScriptPath",3,23);
    Add_VarMiShell("InText",3,24);
    // The length constant is passed as the third argument; its value, 25, is also Version's
    // position.
    Add_VarMiShell("Version",3,__MAXLEN__);
    Add_VarMiShell("SM4F",12,26); //SM4F
    Add_VarMiShell("ListPort",4,27); //ListPort
    Add_VarMiShell("Info",2,28); //Info
    // Last built-in, at position 29; Delete_UserVar keeps every entry up to here.
    Add_VarMiShell("Var",2,29);
  }
  //--------------------------------------------------------------------------------METHODE
  //Initialisations---------------------------------------------------------------
  void Add_VarMiShell(string VarName_,int VarType_,int NumLigne_=1)
  {
    f_VarIsMishell = true;
    // Built-in names are stored with the prefix, so "Timer3" becomes "MISH_Timer3".
    VarName_ = __PREFIXVARMISHELL__ + VarName_;
    elt_ = new Elt(VarName_,NumLigne_,VarType_);
    elt_.Groupe = 2;
    // For timers, the last character gives the timer number: "MISH_Timer3" ends in '3', so
    // TimerIndex is 3 and the timer uses Tab_ReFTime[3].
    if (elt_.IsTypeVariable(5))
    {
      string s = elt_.Name.Substring(elt_.Name.Length-1);
      int i;
      if (Int32.TryParse(s,out i))
      {
        if (i > 0) elt_.TimerIndex = i;
      }
    }
    Liste.Add(elt_);
  }
  //--------------------------------------------------------------------------------METHODE
  bool Add_VarUser(string VarName_,int NumLigne_,ref int Index_)
  { 
    f_VarIsMishell = false;
    // Puts the too-long code in Index_ and leaves the list unchanged.
    if (VarName_.Length > __MAXLEN__)
     {
       Index_ = 425922856;
       return false;
     }
    
    // Lookup ignores case, and "count" resolves to the built-in at position 10, so such names
    // never create a new entry.
    int i = Find(VarName_);
    if (i == -1) //pas trouve
      {
        // New user variables start with type 0; their first Write gives them a type.
        elt_ = new Elt(VarName_,NumLigne_,0);
        elt_.Groupe = 1;
        Liste.Add(elt_);
        Index_=Count-1;
        return true;
      }
    else //trouve
    {
      // A repeated name keeps its entry and only adds the new line number to its reference.
      Liste[i].Update_LigneRef(NumLigne_);     
      Index_=i;
      return true;   
    }    
  }
  //--------------------------------------------------------------------------------METHODE
  void Set_Value(int IndexVar_, int Value_, string ValueTexte_="", float ValueFloat = 0.0F)
  {
    // A timer stores the requested value and sets a reference instant. A non-zero value is a
    // countdown in milliseconds and zero starts an elapsed count; for example, 500 sets the
    // instant to now plus 500 ms.
    if (Liste[IndexVar_].IsTypeVariable(5)) //Timer
    {
      int idx = Liste[IndexVar_].Index; //Timer index 
      // Index and TimerIndex share one field, so this is the number parsed from the name.
      if ((idx > 0) & (idx < 6))
      {
        DateTime x = DateTime.Now;
        Liste[IndexVar_].Int32bits = Value_;
        if (Value_ != 0)
        {
          TimeSpan y = new TimeSpan(0,0,0,0,Value_);
          Tab_ReFTime[idx] = x.Add(y);
        }
        else
        {
          Tab_ReFTime[idx] = x;
        }
        return;
      }
    }//is timer

    if (Liste[IndexVar_].IsTypeVariable(3) )
      { //chaine de type variable
         // Position 15 is MiShellEnvVar; its text also goes to the user-level MISHELL_VAR
         // environment variable, which the getters and Read return instead of the stored text.
         if (IndexVar_ == 15) //MiShellEnvVar
         {
             System.Environment.SetEnvironmentVariable("MISHELL_VAR",ValueTexte_, System.EnvironmentVariableTarget.User);
         }//MiShellEnvVar
         Liste[IndexVar_].Texte = ValueTexte_;    
      }     
    else if (Liste[IndexVar_].IsTypeVariable(4) )
      { //chaine de type constante
           Liste[IndexVar_].Texte = ValueTexte_;    
      }     
      
    else if (Liste[IndexVar_].IsTypeVariable(9) )
      { //Flottant  
           Liste[IndexVar_].Flottant = ValueFloat;    
      }     
    else
      { //Entier
           // Any other type, including a timer whose number is out of range, stores the integer.
           Liste[IndexVar_].Int32bits = Value_;    
      }     

    
  }
  /// <summary>
  /// Each typed overload fills the unused arguments with defaults, and the entry's type then
  /// selects which field is written.
  /// </summary>
  internal void Set_Value(int IndexVar_, int Value) { Set_Value(IndexVar_, Value, "", 0.0F); }
  internal void Set_Value(int IndexVar_, string Value){ Set_Value(IndexVar_, 0, Value, 0.0F); }
  internal void Set_Value(int IndexVar_, float Value) { Set_Value(IndexVar_, 0, "", Value); }
  
  //--------------------------------------------------------------------------------METHODE
  int Find(string name_)
  {
    // A bare "count", in any case, maps to MISH_Count at position 10 without scanning the list.
    if (name_.ToLower() == "count") return 10;
    int i = 0;
    foreach (Elt e in Liste)
    {
      // The first case-insensitive match wins.
      if (e.Is(name_)) return i;
      i++;
    }
    return -1;
  }
  //--------------------------------------------------------------------------------METHODE

//--------------------------------------------------------------------------------CLASSE LISTE_VARIABLE
//================================================================================CLASSE LISTE_VARIABLE

  //================================================================================CLASSE VARIABLE
  protected class Elt
  {
    /// <summary>
    /// Type code that decides which value field is meaningful and how Read, Write and Get_Value
    /// treat the entry.
    /// </summary>
    protected int TypeVariable;

    protected string Variable_Name;
    protected int    Int_Value;
    protected string Txt_Value;
    protected float  Float_Value;
    protected string Liste;
    protected int    _Index_;
    protected bool   Initialized;
    protected int _Groupe_;
    /// <summary>
    /// Built up by Update_LigneRef and shown only by ToString.
    /// </summary>
    protected string Ligne_Ref;
    //=====================================================METHODE
    
    //--------
    //Creator
    internal Elt(string label_,int ligne_,int typevariable_)
    { 
       Initialisation(typevariable_);
       Name = label_;
       Update_LigneRef(ligne_);    
    }
    //----------------------------------------------------METHODE

    //----------------------------------------------------METHODE
    protected void Initialisation(int type_)
    { 
       Name="";
       Int_Value=0;
       Texte="";
       Initialized=false;
       Groupe=0;
       Index=0;
       Ligne_Ref="";
       TypeVariable= type_;
    }
    //----------------------------------------------------METHODE

    //----------------------------------------------------METHODE
    internal int TimerIndex { get {return _Index_;} set{_Index_ = value;} }
    //----------------------------------------------------METHODE

    //----------------------------------------------------METHODE
    public int Index{ get {return _Index_;} set{_Index_ = value;} }
    //----------------------------------------------------METHODE
    
    //----------------------------------------------------METHODE
    public string Name
    { get {return Variable_Name;} set{Variable_Name = value;} }
    //----------------------------------------------------METHODE
    
    //--------------------------------------------------------METHODE
    public int Int32bits{get {return Int_Value;} set{Int_Value = value;}}
    //---------------------------------------METHODE
    
    //--------------------------------------------------------METHODE
    public string Texte{get {return Txt_Value;} set{Txt_Value = value;}}
    //---------------------------------------METHODE
    
    //--------------------------------------------------------METHODE
    public float Flottant
    {
      get {return Float_Value;}
      set{Float_Value = value;}
    }
    //---------------------------------------METHODE
    
    //----------------------------------------------------METHODE
    public bool IsInitialized{ get {return Initialized;} }
    //----------------------------------------------------METHODE
    
    //----------------------------------------------------METHODE
    public int Groupe{ get {return _Groupe_;} set{_Groupe_ = value;} }
    //----------------------------------------------------METHODE
    
    //--------------------------------------------------------METHODE
    public int Type
    {
      get { return (int)TypeVariable; }
      set { TypeVariable = value; }
    }
    //---------------------------------------METHODE
    
    //----------------------------------------------------METHODE
    public bool IsTypeVariable(int _type) {return TypeVariable == _type;  }
    //-------------------------------------------------------METHODE
    
    //----------------------------------------------------METHODE
    public bool Is(string _template) { return Name.ToUpper() == _template.ToUpper();  }
    //-------------------------------------------------------METHODE
    
    //----------------------------------------------------METHODE
    public static bool IsLikeVarMiShell(string _template) { return _template.ToUpper().Contains(__PREFIXVARMISHELL__);  }
    //--------------------------------------------------------METHOD
    
    //------------------------------------------------------METHODE
    public override string ToString()
    {
      return $"v={Int32bits} {Name} [{Groupe}|{Index}] ?={IsInitialized}  ({Ligne_Ref})";       
    }
    //--------------------------------------------------------METHODE

    //----------------------------------------------------METHODE
    public void Update_LigneRef(int myLigne_)
    {
      Ligne_Ref += "_" + myLigne_;
    }
    //------------------------------------------------------METHODE
    //---------------------------------------------------METHODE
  }
  //================================================================================CLASSE VARIABLE
   const string __PREFIXVARMISHELL__ = "MISH_";
  //----------------------------------------------------------------------------METHODE

  //----------------------------------------------------------------------------METHODE
  internal void Clear()
  {
    // Reinstalls the built-ins so positions 0 to 29 stay valid after the wipe.
    Liste.Clear();
    Install_VarMiShell();
  }
  //----------------------------------------------------------------------------METHODE

  //----------------------------------------------------------------------------METHODE
  internal void Delete_UserVar()
  {
    // Removes every entry after the 30 built-ins; any handle above 29 becomes invalid.
    Liste.RemoveRange(30, Liste.Count - 30);
  }

  //----------------------------------------------------------------------------METHODE

  char [] CharSet;
  //----------------------------------------------------------------------------METHODE
  internal bool TryInstallVariable(ref string Input_, ref int Retour_, int NumeroDeLigne_, bool FromIndexeur = false)
  {
    int idx= -1 ;
    int _ercode_= 0 ;
    string _name_ ;
    
    // Only leading spaces are trimmed before the empty check.
    CharSet = new char[] { ' '};
    Input_ = Input_.TrimStart(CharSet);
    if (string.IsNullOrEmpty(Input_))
    {
      _ercode_ = 425922857;
      Retour_ = _ercode_;     
      return false;
    }
    
    // Outside indexer use, a missing '@' is supplied, so "abc" and "@abc" parse the same way;
    // indexer input must already start with '@'.
    if (Input_[0] != '@') //: ajout que "@" manque
    {
       if (FromIndexeur)
       {
         _ercode_ = 425922857;
         Retour_ = _ercode_;     
         return false;
       }
       else
          Input_ = '@' + Input_.Trim();
    }
    
    if (Input_[0] != '@')
    {
      _ercode_ = 425922864;
      Retour_ = _ercode_;
      return false;
    }
    
    // Drops the '@'; a lone '@' leaves nothing and fails as empty input.
    Input_ = Input_.Substring(1);
    if (Input_.Length < 1)
    {
      _ercode_ = 425922857;
      Retour_ = _ercode_;     
      return false;
    }
    bool fin_=false;
    bool b_Error_=false;
    int i = 0 ;
    _ercode_ = 425923073;
    while (!fin_ && i < Input_.Length)
    {
      // Scans name characters until the first one outside the set or the end of the input; the
      // loop stops there or on an error.
      if (VariableChar.IsCharInSet(Input_[i]))
      {
        // A digit in the set may appear later in a name but not as its first character.
        if (i == 0)
        {
          if (DaldeTia.MiShell_CaractereSet.MiShell_CharSet.Is_Digit(Input_[i]))
          {
            fin_= true;
            b_Error_= true;
            _ercode_ = 425923074; //Premier caractere numerique
          } 
        }
        
        // i counts accepted characters, so it ends as the name length, the whole input when the
        // name fills it.
        i++;
        
        // A 26th accepted character stops the scan with the too-long code, so names are limited to
        // 25 characters.
        if (i > __MAXLEN__)
        {
          fin_=true;
          b_Error_= true;
          _ercode_ = 425922856;//trop long
        }
      }
      else
      {
        // A character outside the set ends the name; if it is the very first character, code 0
        // reports that the text is not a variable.
        fin_ = true;
        if (i==0)//pas le premier caractere
        {
            b_Error_= true;
            _ercode_ = 0; //Not a variable 
        }
      }
    }//while
    
    if (b_Error_)
    {
      Retour_ = _ercode_;
      return false;
    }
    
    // For "abc" followed by a character outside the set, i is 3 and the name is "abc".
    _name_= Input_.Substring(0, i);       
    // A name containing the prefix anywhere, in any case, must already exist, so a script cannot
    // create new prefixed variables.
    if (Elt.IsLikeVarMiShell(_name_))
    {
      idx = Find(_name_);
      if (idx == -1)
      {
       _ercode_ = 425922855;
       Retour_ = _ercode_;
       return false;
      }
    }
    
    // Registers a new name or updates an existing name's line reference; in both cases idx becomes
    // its position.
    if (Add_VarUser(_name_,NumeroDeLigne_, ref idx))
      {
        // On success, Input_ is left holding the trimmed text that follows the name, for the
        // caller to parse next.
        Input_= Input_.Substring(i).Trim();
        Retour_ = idx;
        return true;
      }
    else
      {
        Retour_ = idx;
        return false;
      }      
  }
  //----------------------------------------------------------------------------METHODE

  //------------------------------------------------------------METHODE
  internal int Get_Value(int IndexVar_)
  {
    // Timer reads: with a countdown set, the result is 1 until the deadline passes and 0 after it.
    // With zero set, the result is the milliseconds since the reference instant, for example about
    // 1500 at 1.5 s after Set_Value(idx, 0).
    if (Liste[IndexVar_].IsTypeVariable(5)) //pour Timer
    {
      int val = Liste[IndexVar_].Int32bits; //MiShell Code Variable Value
      int idx = Liste[IndexVar_].TimerIndex; //Index Timer
      if ((idx > 0) & (idx < 6))
      {
        TimeSpan y;
        DateTime x = DateTime.Now;
        if (val != 0)
        {
          if (x > Tab_ReFTime[idx]) return 0;
          return 1;
        }
        else
        {
          y = x.Subtract(Tab_ReFTime[idx]);
          return (int)y.TotalMilliseconds;
        }      
      }
      // A timer whose number is out of range reads as 1.
      return 1;
    }//is timer
    return Liste[IndexVar_].Int32bits;
  }
  internal string Get_Value(int IndexVar_,string notused_)
  {
    // The string argument only selects this overload; position 15 reads the environment variable
    // instead of the stored text.
    if (IndexVar_ == 15) //MiShellEnvVar
       return System.Environment.GetEnvironmentVariable("MISHELL_VAR",System.EnvironmentVariableTarget.User);
    return Liste[IndexVar_].Texte;
  }
  //------------------------------------------------------------METHODE
  internal bool Get_Value(string name_, ref int value_, ref string valuetexte_)
  {
    // Returns false and leaves both outputs untouched when the name is unknown.
    int i = Find(name_);
    if (i == -1) return false;
    valuetexte_ = "";
    switch ((int)Liste[i].Type)
    {
        case 0: //non defini
            value_ = Liste[i].Int32bits;
            return true;
        case 3: //chaine de type variable
            if (i == 15) //MiShellEnvVar
            {
                valuetexte_ = System.Environment.GetEnvironmentVariable("MISHELL_VAR", System.EnvironmentVariableTarget.User);
                return true;
            }
            valuetexte_ = Liste[i].Texte;
             // Empty or null text is replaced by a fixed marker string, so this branch never
             // returns an empty string.
             if (string.IsNullOrEmpty(valuetexte_))
             {
                valuetexte_ = "_!!__MN";
             }
             return true;
             
        case 4: //chaine de type constante
                valuetexte_ = Liste[i].Texte;
                return true;
        case 7: //Date
          DateTime quand = DateTime.Now;
          valuetexte_ = quand.ToShortDateString();
          return true;

        case 6: //Heure
            DateTime quand2 = DateTime.Now;
            valuetexte_ = quand2.ToLongTimeString();
            return true;
        case 2: //Entier
            value_ = Liste[i].Int32bits;
            return true;
    }//@
    // Other types, timers included, go through the integer Get_Value, which computes timer results
    // and otherwise returns the stored integer.
    value_ = Get_Value(i);
    return true;
  }
  internal int Get_Type(int IndexVar_)
  {
    if (!Checked(IndexVar_)) return 11;
    return Liste[IndexVar_].Type;
  }
  //----------------------------------------------------------------------------METHODE
  internal int Read(int IndexVar_, ref object Value_)
  {
    DateTime quand;
    // The result tells what Value_ now holds: 2 integer, 3 string, 9 float, 12 the position itself
    // for type 12, and 11 for a rejected position.
    if (Checked(IndexVar_))
    {
      switch (Get_Type(IndexVar_))
      {           
        case 0: //non defini
          Value_ = Liste[IndexVar_].Int32bits;
          return 0; 
              
        case 2: //Entier
          Value_ = Liste[IndexVar_].Int32bits;
          return 2;       

        case 9: //Flottant
          Value_ = Liste[IndexVar_].Flottant;
          return 9;       

        case 3: //chaine de type variable
          if (IndexVar_ == 15) //MiShellEnvVar
          {
           Value_ = System.Environment.GetEnvironmentVariable("MISHELL_VAR",System.EnvironmentVariableTarget.User);
           return 3;
          }
          Value_ = Liste[IndexVar_].Texte;
          return 3;
          
        case 4: //chaine de type constante
          Value_ = Liste[IndexVar_].Texte;
          // Constant strings, dates and times are all reported as plain strings (3).
          return 3;

        case 7: //Date
           quand = DateTime.Now;
         Value_ = quand.ToShortDateString();
          return 3;

        case 6: //Heure
            quand = DateTime.Now;
           Value_ = quand.ToLongTimeString();
            return 3;
           
        case 5: //Timer
          Value_ = Get_Value(IndexVar_);
          return 2;

        case 12:
            Value_ = IndexVar_;
            return 12;
      }//switch type
      // A type not listed, such as 1, returns 0 and leaves Value_ unchanged.
      return 0;
    }
    return 11;
  }
  //----------------------------------------------------------------------------METHODE
  internal int Write(int IndexVar_, int Type_, object Value_)
  {
    // Value_ must box exactly the type that Type_ names (int, string or float), because the
    // unboxing casts below throw otherwise.
    if (!Checked(IndexVar_)) return 11; 
    int typ = Get_Type(IndexVar_);  
    // An untyped user variable takes the written type first, so Write(idx, 2, 5) on a new variable
    // makes it an integer, stores 5 and returns 2.
    if (typ == 0)
      {
        typ = Type_; 
        Liste[IndexVar_].Type = Type_;
      }

    switch (typ)
    {
      
      case 11: //Erreur
        return 11;
        
      // Type 1 accepts an integer, string or float and switches the entry to that type.
      case 1: 
        switch(Type_)
           {
             case 2:
                Liste[IndexVar_].Int32bits = (int)Value_;
                Liste[IndexVar_].Type = 2;
                return 2;       
             case 3:
                Liste[IndexVar_].Texte = (string)Value_;
                Liste[IndexVar_].Type = 3;
                return 3;
             case 9:
                Liste[IndexVar_].Flottant = (float)Value_;
                Liste[IndexVar_].Type = 9;
                return 9;
             default:
                return 11;
           }
      default: //type connu         
        // A known type needs a matching Type_; constant strings (4) and other unlisted types reach
        // the default case and are refused with 11.
        if (typ == Type_)
          {
           switch (typ)
            {
              case 2: //Entier
                // Position 28 is Info; the new value goes to the delegate before it is stored.
                if (IndexVar_ == 28) //Info
                {
                        Dlg_Setting($"MISH_Info = {(int)Value_}");
                }
                Liste[IndexVar_].Int32bits = (int)Value_;
                return 2;       

              case 3: //chaine de type variable
                if (IndexVar_ == 15) //MiShellEnvVar
                {
                          System.Environment.SetEnvironmentVariable("MISHELL_VAR",(string)Value_, System.EnvironmentVariableTarget.User);
                }
                // Position 12 is PortUsed; the delegate receives "Port = " followed by the text.
                if (IndexVar_ == 12) //PortUsed
                {
                          Dlg_Setting($"Port = {(string)Value_}");
                }
                Liste[IndexVar_].Texte = (string)Value_;
                return 3;

              case 9: //Flottant
                Liste[IndexVar_].Flottant = (float)Value_;
                return 9;

              default:
                return 11; //incompatible
            }          
          }//type connu
        else
          {
             // When Type_ is not 5, a timer still takes the value, which must box an int, and
             // Set_Value starts the countdown or elapsed count.
             if (typ == 5) //Timer
              {
               Set_Value(IndexVar_, (int)Value_);
               return 2;
              }
             return 11; //incompatible
          }     
    }//switch
  }
  //----------------------------------------------------------------------------METHODE
}
//------------------------------------------------------------------------------CLASSE VARIABLE
