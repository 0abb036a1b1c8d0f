/*
 * Compiles parsed assignment and comparison statements into a list of records and later runs them
 * through callbacks supplied by the host. A parser drives the int, string and float Set overloads
 * one field at a time. INITIALISATION creates a fresh record in elt_, the operand calls fill it
 * and settle its model, and FINALISE appends it to List_ and returns its index. Apply then takes a
 * stored index, evaluates the right-hand operands and applies the operator, and either writes the
 * left variable or reports a comparison result. Operators, qualifiers, the indexer, substitution
 * and variable access all go through the delegates, which must be installed before Apply runs.
 */
using DaldeTia.MiShell_2020;
using DaldeTia.MiShell_2020.Mishell_Indexeurs;
using DaldeTia.Mishell_OperateurAndType;
using DaldeTia.Mishell_Qualifier;
using System;
using System.Collections.Generic;

/// <summary>
/// MiShell_Affectation permet de gerer les bouts de code contenant des affectation et d'executer ces codes
/// </summary>
public class MiShell_Affectation
{
    /// <summary>
    /// Shape codes for the right-hand side, stored in Elt_.LeModel: a variable or a constant as
    /// first operand, either alone or followed by an operator and a second operand that is itself a
    /// variable or a constant. The first-operand Set calls pick __VAR__ or __CTE__, and a
    /// second-operand call upgrades that to the matching binary form.
    /// </summary>
    private const int __VAR_op_VAR__ = 1;
    private const int __VAR_op_CTE__ = 2;
    private const int __VAR__        = 3;
    private const int __CTE_op_VAR__ = 4;
    private const int __CTE_op_CTE__ = 5;
    private const int __CTE__        = 6;


    //==============================================================================================================================================
    //	DELEGUES
    //============================================================================================================================================== 

    public delegate bool __ApplyIndexeur(int ref_fonction,int indexeur,int gamme, ref int type, ref object retour);
    /// <summary>
    /// WhatTodo_ selects the kind of work (__UNAIRE or __COMPARE in the calls here) and Index_ the
    /// operator code. The result is the computed value as an object.
    /// </summary>
    public delegate object __ApplyOperateur(int WhatTodo_, int Index_, object OperandeA, int typeA, object OperandeB, int typeB);
    /// <summary>
    /// Called with BINAIRE in Apply; the returned int is either a result type or
    /// CTE_Erreur.DONTAFFECT.
    /// </summary>
    public delegate int __CheckOperateur(bool WhatToDo, int Index_, int typeA, int typeB);

    /// <summary>
    /// Used with __QUALIFY to transform a variable's int value, and with __ASSIGN_IF_FLAG to
    /// combine the old value of the left variable with the new one.
    /// </summary>
    public delegate object __ApplyQualifier(object OperandeA, object OperandeB, int index, int WhatToDo);
    /// <summary>
    /// May rewrite a text operand in place; Apply keeps the rewritten string only when this returns
    /// true.
    /// </summary>
    public delegate bool __ApplySubstitute(ref string Operande);

    /// <summary>
    /// Returns the variable's type and fills Value_; Apply treats a returned 0 as a variable that
    /// does not exist yet.
    /// </summary>
    public delegate int __ReadVariable(int index_, ref object Value_);
    public delegate int __WriteVariable(int index_, int Type_, object Value_);


    //==============================================================================================================================================
    //	CHAMPS PROTEGES
    //============================================================================================================================================== 
    private __ApplyOperateur Dlg_ApplyOperateur;
    private __CheckOperateur Dlg_CheckOperateur;
    private __ApplyQualifier Dlg_ApplyQualifier;

    private __ApplyIndexeur Dlg_ApplyIndexeur;
    private __ApplySubstitute Dlg_ApplySubstitute;
    private __ReadVariable Dlg_ReadVariable;
    private __WriteVariable Dlg_WriteVariable;

    /// <summary>
    /// Passed as the first argument of the check callback to say whether the operator is used as
    /// unary or binary.
    /// </summary>
    private const bool UNAIRE = true;
    private const bool BINAIRE = false;

    //==============================================================================================================================================
    //	CHAMPS PRIVEES
    //==============================================================================================================================================
 
    protected class Elt_
    {
        /// <summary>
        /// Statement kind given at INITIALISATION, which Apply compares with WORD_COMPAR and
        /// WORD_AFFECT; Init leaves it untouched.
        /// </summary>
        public int WhatAboutIsIt;
        /// <summary>
        /// One of the six shape constants above; it starts as __CTE__.
        /// </summary>
        public int LeModel;
        /// <summary>
        /// Index of the target variable, read and written through the variable callbacks.
        /// </summary>
        public int Left;
        public int L_nature;
        public int L_qualifieur;
        public int L_Indexeur;
        public int L_GammeIndxr;
        /// <summary>
        /// Unary operator code applied to operand A when that operand is an int.
        /// </summary>
        public int UnaireA;
        public int Ra_nature;
        /// <summary>
        /// Holds an int constant or, when Ra_nature is __TYPE_VAR, the index of the variable to
        /// read; Rb_int works the same way for operand B.
        /// </summary>
        public int Ra_int;
        public string Ra_txt;
        public float Ra_float;
        public int Ra_qualifieur;
        public int Ra_indexeur;
        /// <summary>
        /// A range greater than 0 makes Apply replace operand A with the indexer callback's result;
        /// 0, the default, skips the indexer.
        /// </summary>
        public int Ra_GammeIndxr;
        public int Operation;
        public int UnaireB;
        public int Rb_nature;
        public int Rb_int;
        public string Rb_txt;
        public float Rb_float;
        public int Rb_qualifieur;
        public int Rb_indexeur;
        public int Rb_GammeIndxr;
        /// <summary>
        /// Filled from the EXTRAINFO data.
        /// </summary>
        public int LigneRef;

        public Elt_(int analyse_=0)
        {
            Init();
            WhatAboutIsIt = analyse_;
        }

        /// <summary>
        /// Restores every field except WhatAboutIsIt to its default, so ABANDON empties the record
        /// while keeping its statement kind.
        /// </summary>
        internal void Init()
        {
            LeModel = __CTE__;
            int di = MiShell_Indexeurs.DefaultValue;
            L_Indexeur = di;
            Ra_indexeur = di;
            Rb_indexeur = di;
            int gm = 0;
            L_GammeIndxr = gm;
            Ra_GammeIndxr = gm;
            Rb_GammeIndxr = gm;
            int mq = MiShell_Qualifier.DefaultValue;
            L_qualifieur = mq;
            Ra_qualifieur = mq;
            Rb_qualifieur = mq;
            Left = 0;
            L_nature = 0;
            UnaireA = MiShell_OperateurAndType.DefaultValue;
            Ra_nature = 0;
            Ra_int = 0;
            Ra_txt = string.Empty;
            Ra_float = 0F;
            Operation = MiShell_OperateurAndType.DefaultValue;
            UnaireB = MiShell_OperateurAndType.DefaultValue;
            Rb_nature = 0;
            Rb_int = 0;
            Rb_txt = string.Empty;
            Rb_float = 0F;
            LigneRef = 0;
        }
    }

    /// <summary>
    /// Finished records in the order FINALISE added them; Apply indexes into this list.
    /// </summary>
    protected List<Elt_> List_;
    /// <summary>
    /// Record under construction, which every Set call before FINALISE writes into. After FINALISE
    /// it still points at the stored record until the next INITIALISATION, and Apply also sets it
    /// to the record being run.
    /// </summary>
    protected Elt_ elt_;
    protected int Index_Liste;

    //==============================================================================================================================================
    //	CONSTRUCTEURS, DESTRUCTEURS, CLONES, CONVERTEUR
    //==============================================================================================================================================

    public void Set(__ApplyOperateur ptrfn_)       => Dlg_ApplyOperateur = ptrfn_;
    /// <summary>
    /// Each overload installs one callback; a later call with the same delegate type replaces the
    /// earlier one.
    /// </summary>
    public void Set(__CheckOperateur checkoperateur_) => Dlg_CheckOperateur = checkoperateur_;
    public void Set(__ApplyQualifier ptrfn_)       => Dlg_ApplyQualifier = ptrfn_;
    public void Set(__ApplyIndexeur ptrfn_)        => Dlg_ApplyIndexeur = ptrfn_;
    public void Set(__ApplySubstitute ptrfn_)      => Dlg_ApplySubstitute = ptrfn_;
    public void Set(__ReadVariable ptrfn_)         => Dlg_ReadVariable = ptrfn_;
    public void Set(__WriteVariable ptrfn_)        => Dlg_WriteVariable = ptrfn_;

    //==============================================================================================================================================
    //	CONSTRUCTEURS, DESTRUCTEURS, CLONES, CONVERTEUR
    //==============================================================================================================================================

    public MiShell_Affectation()
    {
        // Delegate fields not assigned here also start null; every delegate has to be installed
        // through Set before Apply, since Apply and its helpers call them directly.
        Dlg_ReadVariable = null;
        Dlg_ApplyQualifier = null;
        List_ = new List<Elt_>();
        elt_ = null;
        Index_Liste = 0;
    }

    //==============================================================================================================================================
    //	PROPRIETES
    //==============================================================================================================================================

    public int Count { get { return List_.Count; } }

    //==============================================================================================================================================
    //	METHODES PUBLIQUES
    //==============================================================================================================================================

    public void Clear()
    {
        // Only finished records are removed; elt_ is left as it is.
        List_.Clear();
    }

    /// <summary>
    /// Stores one parsed piece per call in elt_, keyed by what_; data_ carries the value and
    /// moredata_ the indexer range. While no record exists, the calls that test elt_ for null do
    /// nothing. The result is the current Count, except for INITIALISATION of an assignment or a
    /// comparison (CONTROLBLOCK or TESTBLOCK) and for FINALISE (the new record's index).
    /// </summary>
    public int Set(CTE_Analyse.WhatData what_, int data_ = 0, int moredata_ = 0)
    {
        int retour = Count;
        switch (what_)
        {
            case CTE_Analyse.WhatData.INITIALISATION:
                int type = data_;
                // Starts a new record; the previous one, if it was finalised, stays in List_.
                elt_ = new Elt_(type);
                if (type == CTE_Global.WORD_AFFECT) retour = CTE_Global.CONTROLBLOCK;
                if (type == CTE_Global.WORD_COMPAR) retour = CTE_Global.TESTBLOCK;
                break;
            case CTE_Analyse.WhatData.EXTRAINFO:
                int ligneref_ = data_;
                if (elt_ != null) elt_.LigneRef = ligneref_;
                break;
            case CTE_Analyse.WhatData.LEFT_VALUE:
                if (elt_ != null) elt_.Left = data_;
                break;
            case CTE_Analyse.WhatData.LEFT_TYPE:
                if (elt_ != null) elt_.L_nature = data_;
                break;
            case CTE_Analyse.WhatData.LEFT_QUALIFIER:
                if (elt_ != null) elt_.L_qualifieur = data_;
                break;
            case CTE_Analyse.WhatData.RIGHT_UNAIRE_A:
                if (elt_ != null) elt_.UnaireA = data_;
                break;
            case CTE_Analyse.WhatData.RIGHT_VA_IS_INT:
                if (elt_ != null)
                {
                    elt_.Ra_int = data_;
                    elt_.Ra_nature = CTE_Elementaire.__TYPE_INT;
                    elt_.LeModel = __CTE__;
                }
                break;
            case CTE_Analyse.WhatData.RIGHT_VA_IS_VAR:
                if (elt_ != null)
                {
                    elt_.Ra_int = data_;
                    elt_.Ra_nature = CTE_Elementaire.__TYPE_VAR;
                    // Operand A sets the model outright, so it has to be supplied before operand
                    // B, or the binary model chosen by B would be reset.
                    elt_.LeModel = __VAR__;
                }
                break;
            case CTE_Analyse.WhatData.RIGHT_QUALIFIER_A:
                if (elt_ != null) elt_.Ra_qualifieur = data_;
                break;
            case CTE_Analyse.WhatData.OPERATION:
                if (elt_ != null) elt_.Operation = data_;
                break;
            case CTE_Analyse.WhatData.RIGHT_UNAIRE_B:
                if (elt_ != null) elt_.UnaireB = data_;
                break;
            case CTE_Analyse.WhatData.RIGHT_VB_IS_INT:
                if (elt_ != null)
                {
                    elt_.Rb_nature = CTE_Elementaire.__TYPE_INT;
                    elt_.Rb_int = data_;
                    // At most one of the two tests can match. For example, after RIGHT_VA_IS_VAR
                    // the model is __VAR__, and an int B then turns it into __VAR_op_CTE__.
                    if (elt_.LeModel == __CTE__) elt_.LeModel = __CTE_op_CTE__;
                    if (elt_.LeModel == __VAR__) elt_.LeModel = __VAR_op_CTE__;
                }
                break;
            case CTE_Analyse.WhatData.RIGHT_VB_IS_VAR:
                if (elt_ != null)
                {
                    elt_.Rb_nature = CTE_Elementaire.__TYPE_VAR;
                    elt_.Rb_int = data_;
                    if (elt_.LeModel == __CTE__) elt_.LeModel = __CTE_op_VAR__;
                    if (elt_.LeModel == __VAR__) elt_.LeModel = __VAR_op_VAR__;
                }
                break;
            case CTE_Analyse.WhatData.RIGHT_QUALIFIER_B:
                if (elt_ != null) elt_.Rb_qualifieur = data_;
                break;
            case CTE_Analyse.WhatData.LEFT_INDEXEUR:
                if (elt_ != null)
                {
                    elt_.L_Indexeur = data_;
                    // moredata_ is the indexer range, kept alongside the indexer code.
                    elt_.L_GammeIndxr = moredata_;
                }
                break;
            case CTE_Analyse.WhatData.RIGHT_INDEXEUR_A:
                if (elt_ != null)
                {
                    elt_.Ra_indexeur = data_;
                    elt_.Ra_GammeIndxr = moredata_;
                }
                break;
            case CTE_Analyse.WhatData.RIGHT_INDEXEUR_B:
                if (elt_ != null)
                {
                    elt_.Rb_indexeur = data_;
                    elt_.Rb_GammeIndxr = moredata_;
                }
                break;
            case CTE_Analyse.WhatData.FINALISE:
                // The record is appended by reference and its index is returned for later use with
                // Apply. For example, with two records already stored, this FINALISE returns 2.
                List_.Add(elt_);
                return Count - 1;
            case CTE_Analyse.WhatData.ABANDON:
                // Clears the current record in place instead of creating a new one.
                elt_.Init();
                break;
        }
        return retour;
    }

    /// <summary>
    /// Text counterpart of the int overload for operand A or B; any other what_ is ignored, and the
    /// result is always Count.
    /// </summary>
    public int Set(CTE_Analyse.WhatData what_,string data_)
    {
        switch (what_)
        {
            case CTE_Analyse.WhatData.RIGHT_VA_IS_TXT:
                if (elt_ != null)
                {
                    elt_.Ra_nature = CTE_Elementaire.__TYPE_TXT;
                    elt_.Ra_txt = data_;
                    // As with ints, a text operand A fixes the model at __CTE__ and drops any
                    // binary form.
                    elt_.LeModel = __CTE__;
                }
                break;
            case CTE_Analyse.WhatData.RIGHT_VB_IS_TXT:
                if (elt_ != null)
                {
                    elt_.Rb_nature = CTE_Elementaire.__TYPE_TXT;
                    elt_.Rb_txt = data_;
                    if (elt_.LeModel == __CTE__) elt_.LeModel = __CTE_op_CTE__;
                    if (elt_.LeModel == __VAR__) elt_.LeModel = __VAR_op_CTE__;
                }
                break;
        }
        return Count;
    }
    /// <summary>
    /// Float counterpart of the int overload; the same ordering rule between operands A and B
    /// applies.
    /// </summary>
    public int Set(CTE_Analyse.WhatData what_, float data_)
    {
        switch (what_)
        {
            case CTE_Analyse.WhatData.RIGHT_VA_IS_FLOAT:
                if (elt_ != null)
                {
                    elt_.Ra_nature = CTE_Elementaire.__TYPE_FLOAT;
                    elt_.Ra_float = data_;
                    elt_.LeModel = __CTE__;
                }
                break;
            case CTE_Analyse.WhatData.RIGHT_VB_IS_FLOAT:
                if (elt_ != null)
                {
                    elt_.Rb_nature = CTE_Elementaire.__TYPE_FLOAT;
                    elt_.Rb_float = data_;
                    if (elt_.LeModel == __CTE__) elt_.LeModel = __CTE_op_CTE__;
                    if (elt_.LeModel == __VAR__) elt_.LeModel = __VAR_op_CTE__;
                }
                break;
        }
        return Count;
    }

    //==============================================================================================================================================
    //	METHODES PRIVATE
    //==============================================================================================================================================

    public bool Apply(int index_,out bool comparaison_)
    {
        // Runs the record at index_. It returns false when an operand can't be read, when the
        // indexer declines, when the types don't match for a comparison, or when the operation
        // can't be typed. comparaison_ carries the test result and stays true for assignments.
        // Operand B is evaluated before operand A, both through the same type variable, and a type
        // of 0 from either stops execution.
        bool retour = true;
        comparaison_ = true;
        object opA = 0;
        int tA = 0;
        object opB = 0;
        int tB = 0;
        object retourval_ = 0;
        int typefinal = 0;
        int ty_retval = 0;
        elt_ = List_[index_];
        GetRight_B(elt_, ref opB, ref ty_retval);
        if (ty_retval == 0) return false;
        tB = ty_retval;
        GetRight_A(elt_, ref opA, ref ty_retval);
        if (ty_retval == 0) return false;
        tA = ty_retval;
        // Only operand A is indexed: Ra_int, the indexer code and its range go to the callback,
        // and the type and value it returns replace opA.
        if (elt_.Ra_GammeIndxr>0)
        {
            //obtient index |ValeurRetour|arg1|argN
            int ty_ = 0;
            object ret_retour = null;
            Dlg_ApplyIndexeur(elt_.Ra_int,elt_.Ra_indexeur, elt_.Ra_GammeIndxr, ref ty_, ref ret_retour);
            // DONTAPPLY from the indexer stops execution before any variable is touched.
            if (ty_ == CTE_Erreur.DONTAPPLY) return false;
            tA = ty_;
            opA = ret_retour;
        }
        //
        if (tB == CTE_Elementaire.__TYPE_TXT)
        {
            string str = (string)opB;
            if (Dlg_ApplySubstitute(ref str)) opB = str;
        }
        if (tA == CTE_Elementaire.__TYPE_TXT)
        {
            string str = (string)opA;
            if (Dlg_ApplySubstitute(ref str)) opA = str;
        }
        //
        int wt = elt_.Operation;
        switch (elt_.WhatAboutIsIt)
        {
            case CTE_Global.WORD_COMPAR:
                {
                    object cmp_val;
                    cmp_val = 0;
                    // Only int and text operands are compared through the callback. For other
                    // matching types cmp_val stays 0 and comparaison_ becomes false. A non-zero
                    // result means the test holds.
                    if (Check(tA,tB))
                    {
                        if (tA == CTE_Elementaire.__TYPE_INT) cmp_val = Dlg_ApplyOperateur(CTE_Operateur.__COMPARE, wt, opA,tA, opB,tB);
                        if (tA == CTE_Elementaire.__TYPE_TXT) cmp_val = Dlg_ApplyOperateur(CTE_Operateur.__COMPARE, wt, opA,tA, opB,tB);
                        comparaison_ = ((int)cmp_val) != 0;
                    }
                    else retour = false;
                }
                break;
            case CTE_Global.WORD_AFFECT:
                {
                    int oldtype = 0;
                    object val_op;
                    object old_varval = 0;
                    // BINAIRE asks the callback for the result type of the binary operation.
                    // DONTAFFECT means the operand types can't be combined, and nothing is
                    // written.
                    typefinal = Dlg_CheckOperateur(BINAIRE,wt,tA,tB);
                    if (typefinal != CTE_Erreur.DONTAFFECT)
                    {
                        // The value is computed from both operands; the first argument passed is
                        // __COMPARE, as in the comparison branch.
                        val_op = Dlg_ApplyOperateur(CTE_Operateur.__COMPARE, wt, opA, tA, opB, tB);
                        oldtype = Dlg_ReadVariable(elt_.Left, ref old_varval);
                        // A read type of 0 means the variable does not exist yet, so it takes the
                        // result type and is created by the write.
                        if (oldtype == 0) oldtype = typefinal;//c'est une nouvelle VAR
                        // The write happens only when the variable's existing type equals the
                        // result type; when they differ, nothing is written and Apply still
                        // returns true.
                        if (oldtype == typefinal)
                        {
                            // For ints, the left qualifier decides through __ASSIGN_IF_FLAG how
                            // the old value and the new one combine; other types are simply
                            // replaced.
                            if (oldtype == CTE_Elementaire.__TYPE_INT) old_varval = (int)Dlg_ApplyQualifier(old_varval, val_op, elt_.L_qualifieur, CTE_Qualifier.__ASSIGN_IF_FLAG);
                            else old_varval = val_op;
                            Dlg_WriteVariable(elt_.Left, oldtype, old_varval);
                        }
                    }
                    else retour = false;
                }
                break;
        }
        return retour;
    }

    /// <summary>
    /// Evaluates the second operand into value and type_. Single-operand models yield NEVER_TYPE
    /// and leave value as passed. A constant B gets the unary operator UnaireB when it is an int,
    /// while text and float constants pass through as stored. A variable B is read through the
    /// callback. An int is then qualified and given the unary operator, text and float pass
    /// through, and a type of 0 from the read is returned as is.
    /// </summary>
    private void GetRight_B(Elt_ me, ref object value, ref int type_)
    {
        type_ = 0;
        switch (me.LeModel)
        {
            case __VAR__:
            case __CTE__:
                type_ = CTE_Erreur.NEVER_TYPE;
                break;
            case __VAR_op_CTE__:
            case __CTE_op_CTE__:
                switch (me.Rb_nature)
                {
                    case CTE_Elementaire.__TYPE_INT://entier

                        value = Dlg_ApplyOperateur(CTE_Operateur.__UNAIRE, me.UnaireB, me.Rb_int ,CTE_Elementaire.__TYPE_INT,null,CTE_Erreur.DONTCHECK);
                        type_ = CTE_Elementaire.__TYPE_INT;
                        break;
                    case CTE_Elementaire.__TYPE_TXT://chaine
                        type_ = CTE_Elementaire.__TYPE_TXT;
                        value = me.Rb_txt;
                        break;
                    case CTE_Elementaire.__TYPE_FLOAT://float
                        type_ = CTE_Elementaire.__TYPE_FLOAT;
                        value = me.Rb_float;
                        break;
                }
                break;
            case __VAR_op_VAR__:
            case __CTE_op_VAR__:
                {
                    int r_indx = me.Rb_int;
                    type_ = Dlg_ReadVariable(r_indx, ref value);
                    switch (type_)
                    {
                        case CTE_Elementaire.__TYPE_INT://entier

                            value = Dlg_ApplyQualifier(value, value, me.Rb_qualifieur, CTE_Qualifier.__QUALIFY);
                            // The value is passed as both operands here, with int as both types.
                            value = Dlg_ApplyOperateur(CTE_Operateur.__UNAIRE, me.UnaireB, value, CTE_Elementaire.__TYPE_INT,value,CTE_Elementaire.__TYPE_INT);
                            break;
                        case CTE_Elementaire.__TYPE_TXT://chaine
                            break;
                        case CTE_Elementaire.__TYPE_FLOAT://float
                            break;
                    }
                }
                break;
        }
    }
    /// <summary>
    /// Evaluates the first operand. For variable models, an int value goes through the qualifier
    /// Ra_qualifieur and then UnaireA. For constant models, the stored value of the kind named by
    /// Ra_nature is returned, with UnaireA applied to ints only.
    /// </summary>
    private void GetRight_A(Elt_ me, ref object value, ref int type_)
    {
        type_ = 0;
        switch (me.LeModel)
        {
            case __VAR_op_VAR__:
            case __VAR_op_CTE__:
            case __VAR__:
                {//VAR
                    int x = me.Ra_int;
                    type_ = Dlg_ReadVariable(x, ref value);
                    
                    // For a lone variable, the time and date indexes give the current clock value
                    // as an int instead of the stored one. The break leaves the outer switch, so
                    // neither qualifier nor unary operator is applied to it.
                    if (me.LeModel == __VAR__ & x == MiShell_Variables.Idx_ValTime)
                    {
                        value = (int)Get_Time();
                        type_ = CTE_Elementaire.__TYPE_INT;
                        break;
                    }
                    if (me.LeModel == __VAR__ & x == MiShell_Variables.Idx_ValDate)
                    {
                        value = (int)Get_Date();
                        type_ = CTE_Elementaire.__TYPE_INT;
                        break;
                    }

                    switch (type_)
                    {
                        case CTE_Elementaire.__TYPE_INT://entier
                            value = Dlg_ApplyQualifier(value, value, me.Ra_qualifieur, CTE_Qualifier.__QUALIFY);
                            value = Dlg_ApplyOperateur(CTE_Operateur.__UNAIRE, me.UnaireA, value, CTE_Elementaire.__TYPE_INT,null,CTE_Erreur.DONTCHECK);
                            break;
                        case CTE_Elementaire.__TYPE_TXT://chaine
                            break;
                        case CTE_Elementaire.__TYPE_FLOAT://float
                            break;
                    }
                }
                break;
            case __CTE_op_VAR__:
            case __CTE_op_CTE__:
            case __CTE__:
                // Constant operands are taken from the record without any variable access or
                // qualifier.
                type_ = me.Ra_nature;
                switch (me.Ra_nature)
                {
                    case CTE_Elementaire.__TYPE_INT://entier
                        value = (int)me.Ra_int;
                        value = Dlg_ApplyOperateur(CTE_Operateur.__UNAIRE, me.UnaireA, value, CTE_Elementaire.__TYPE_INT, null, CTE_Erreur.DONTCHECK);
                        break;
                    case CTE_Elementaire.__TYPE_TXT://chaine
                        value = me.Ra_txt;
                        break;
                    case CTE_Elementaire.__TYPE_FLOAT://float
                        value = (float)me.Ra_float;
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Operands are comparable when their types match, or whenever B's type is __TYPE_INVC,
    /// whatever A's type is.
    /// </summary>
    private bool Check(int Ty_OpA, int Ty_OpB)
    {
        if (Ty_OpA == Ty_OpB) return true;
        if (Ty_OpB == CTE_Elementaire.__TYPE_INVC) return true;
        return false;
    }
    /// <summary>
    /// Packs the clock one byte per field: hour, minute, second and hundredths of a second. For
    /// example, 13:05:30.250 gives 13*0x1000000 + 5*0x10000 + 30*0x100 + 25 = 0x0D051E19, so later
    /// times in a day compare greater as plain ints.
    /// </summary>
    int Get_Time()
    {
        DateTime dt =DateTime.Now;
        int v = dt.Hour * 0x1000000 + dt.Minute * 0x10000 + dt.Second * 0x100 + dt.Millisecond/10;
        return v;
    }
    int Get_Date()
    {
        DateTime dt = DateTime.Now;
        // Packs the date a byte each: year less 2000 (as the YYMD qualifier reads it), month and
        // day. For example, 2024-03-07 gives 24*0x10000 + 3*0x100 + 7 = 0x00180307. Later dates
        // therefore compare greater as plain ints.
        int v = (dt.Year - 2000) * 0x10000 + dt.Month * 0x100 + dt.Day;
        return v;
    }
}
