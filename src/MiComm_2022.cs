/*
 * Drives a serial link to devices that speak several protocols, chosen by name through DriverMidi,
 * which sets the reply analyser, baud rate, timeout and reply checks. Send frames a command for
 * the protocol, and Send_Internal writes it on a new thread that then waits on an auto-reset
 * handle. Lecture, called from DataReceived or from Mono polling, fills BUFCOM and runs the
 * analyser, which signals the handle when a reply ends. After the join, the thread's flags become
 * _Status bits and counters, and ExtractReponseIfNeeded checks the reply and cuts RepBrute from
 * it. On MAC23 and MAC34, Convert turns mnemonics into frames sent one by one, and
 * MacConvert_BuildReponse decodes their replies.
 */
using System;
using System.IO.Ports;
using System.Globalization;
using System.Threading;
using System.IO; // Recherche de ports valides

namespace DaldeTia
{
    public class MiComm_2022
    {
        /// <summary>
        /// The names index the counters in _cptBrut, in declaration order. Create_Structures sizes
        /// that array from the name count, so last gets a slot as well. CptName hands these names
        /// out, so inserting a member shifts every later counter index.
        /// </summary>
        enum ComStatCPT { TotalSend = 0,
            Correct,
            Failed,
            TimeOut,
            BadLng,
            BadChk,
            e_fd,
            o_fd,
            c_fd,
            r_fd,
            dbg,
            last, }

        /// <summary>
        /// Written to _Status to clear every flag at once. Close and Open also return it on their
        /// SIMULATION short cuts.
        /// </summary>
        const int __RESET_STATUS__ = 0;

        /// <summary>
        /// Current_driver holds one of these, and DriverMidi returns the member's name, so each
        /// spelling is also the text the setter accepts. Unknow marks a rejected name.
        /// </summary>
        enum DriverOrProtocol { Unknow = 0, XON, MIMU, MIBL, MIP, DMAC, BMAC, MICROMAC17, MAC23, MAC34, SERIMER, DPM8600, MACEXPERT, BOOT, SM4F, SIMULATION }

        /// <summary>
        /// Logical flags that Set and Reset map onto bits of _Status. Set has no case for cs_FAILED
        /// or last. Is recognises only nine flags and answers false for the rest, even when their
        /// bit is set.
        /// </summary>
        enum Flag { cs_REPONSE = 0, cs_TIMEOUT, cs_SYSTEM, cs_UNEXPECTED, cs_COMLOST, cs_ERRLNG, cs_ERRCHK, cs_OVERRANGE,
            cs_MACCONVERTER, cs_ERRMACCONVERTER, cs_BAUDRATE, cs_PORTNAME, cs_PROTOCOLEFAILED, cs_CLOSE, cs_OPEN, cs_FAILED, last }

        // Delegation
        private PtrDisplay.TypeDelegate_AsciiViewDisplay DelegateSur_AsciiViewDisplay;
        /// <summary>
        /// Signature of the optional text sink; SetOutput stores the sink and switches Output on in
        /// one call.
        /// </summary>
        internal delegate void TypeDelegate_Output(string _texte); // Declaration Type 
        internal void SetOutput(TypeDelegate_Output ptrOutputFn_) { f_OutputIsUsed = true; DelegateSur_Output = ptrOutputFn_; }
        private TypeDelegate_Output DelegateSur_Output;
        /// <summary>
        /// Switches Output on without touching the stored sink, so text goes to a sink stored
        /// earlier or, if none was stored, nowhere.
        /// </summary>
        private void SetOutput() => f_OutputIsUsed = true;
        private void Output(string _texte)
        {
            // Output stays silent until one of the SetOutput overloads has run, and again after
            // ResetDebug. The null-conditional call covers output switched on with no sink stored.
            if (f_OutputIsUsed)
            {
                DelegateSur_Output?.Invoke(_texte);
            }
        }
        /// <summary>
        /// Switches Output off but keeps the sink, so a later parameterless SetOutput resumes with
        /// the same sink.
        /// </summary>
        private void ResetDebug() => f_OutputIsUsed = false;
        private delegate void TypeDelegate_Analyse(); // Declaration Type 
        /// <summary>
        /// Reply analyser of the current protocol, chosen by CheckAndSet_Current_Driver and called
        /// by Lecture after each read; it is null for SIMULATION.
        /// </summary>
        private TypeDelegate_Analyse DelegateSur_Analyse; // Creation de l'instance
        /// <summary>
        /// Created auto-reset and unsignalled in Create_Structures. Lecture sets it when an
        /// analyser reports a complete reply, and Emission_Thread waits on it for up to _Timeout.
        /// </summary>
        private EventWaitHandle ewh_SynchroThread = null;

        /// <summary>
        /// Created in Create_Structures under the name "none", so PortName, BaudRate and IsOpen can
        /// be read before any Open.
        /// </summary>
        private SerialPort my_SerialPort = null;
        /// <summary>
        /// Written by the emission thread when the write throws, and by Send_Internal when the join
        /// expires; Send_Internal reads and clears it after the join.
        /// </summary>
        private bool f_SystemError = false;
        /// <summary>
        /// Set by Emission_Thread when no complete reply arrived within _Timeout; Send_Internal
        /// consumes and clears it.
        /// </summary>
        private bool f_TimeOutError = false;
        /// <summary>
        /// Cleared before each send and by the ACK cases of the analysers. It is raised on NACK, on
        /// a byte out of sequence or, for the line protocols, on a '!'. Send_Internal maps it to
        /// cs_UNEXPECTED and a failure count.
        /// </summary>
        private bool f_TrameEWU = false; // Error With Use

        /// <summary>
        /// Results of the last PortName, BaudRate and driver assignments; Open stops before opening
        /// the port when any of these three is set. f_CloseFailed and f_OpenFailed hold the outcome
        /// of Close and Open.
        /// </summary>
        private bool f_BaudRateFailed = false;
        private bool f_PortNameFailed = false;
        private bool f_ProtocoleFailed = false;
        private bool f_CloseFailed = false;
        private bool f_OpenFailed = false;

        /// <summary>
        /// Set once Mac23_34Converter has built the lists, so Send builds them only on the first
        /// MAC command.
        /// </summary>
        private bool f_MacConverterIsCreate = false;
        /// <summary>
        /// True only for MAC23 and MAC34, whose Send path runs text mnemonics through Convert
        /// instead of sending them as given.
        /// </summary>
        private bool f_ContextIsMac = false;
        /// <summary>
        /// Selects, in ExtractReponseIfNeeded, the length and checksum check of STX frames. MIMU,
        /// MIBL, DPM8600 and SIMULATION leave it false.
        /// </summary>
        private bool f_Need_Check_LG_CHK = false;
        /// <summary>
        /// Recomputed by Send_Internal for each SERIMER command longer than two chars, from its
        /// third char. When true, the analyser expects an STX reply after the ACK instead of
        /// stopping at the ACK.
        /// </summary>
        private bool f_Serimer__CmdeQ = false;
        private bool f_ViewASCII = false;
        /// <summary>
        /// Set by an analyser when its terminator arrives; Lecture then rewinds BUFCOM and signals
        /// the waiting thread.
        /// </summary>
        private bool f_RecepIsDone = false;

        /// <summary>
        /// Raw receive buffer of _MAXCOUNT_ bytes. Idx_BufCom is the next write position and
        /// Cpt_BufCom the space left; Lecture moves both by each read and rewinds them once a reply
        /// completes.
        /// </summary>
        private byte[] BUFCOM;
        private int Idx_BufCom = 0;
        private int Cpt_BufCom = 4096;
        /// <summary>
        /// Next byte of BUFCOM that the analyser will examine. It is reset to 0 before each send,
        /// and by some analysers when their terminator arrives.
        /// </summary>
        private byte Idx_Analyse = 0;
        /// <summary>
        /// Length of the last complete reply held in Reception_BRUT. Zero after a send means no
        /// reply, and Send_Internal then leaves cs_REPONSE cleared.
        /// </summary>
        private int NbRecepChar = 0;

        /// <summary>
        /// Reply as assembled by the analysers, allocated with 255 chars, with a NUL written after
        /// the last stored char; idx_ReceptionBRUT is the next write position.
        /// </summary>
        private char[] Reception_BRUT = null;
        private int idx_ReceptionBRUT = 0;
        private string RepBrute;
        /// <summary>
        /// Set to the same array as Reception_BRUT after each exchange without timeout or system
        /// error; ExtractReponseIfNeeded reads the reply through it.
        /// </summary>
        private char[] Recep;

        private bool f_OutputIsUsed = false; // Utilisation Kit Dev.

        /// <summary>
        /// Bit set of Flag states returned by Status, Send, Open and Close. Set recomputes bit
        /// 0x8000 whenever any bit other than the reply and converter bits is on.
        /// </summary>
        private uint _Status;
        /// <summary>
        /// Status byte that Analyse_XOFFETENDU takes from the reply in place of XOFF, copied out
        /// when a reply ends.
        /// </summary>
        private int _X_Etat;
        /// <summary>
        /// Detail code of the last reply. The outcome of the first byte sets it: 0 for ACK, 0x01
        /// for NACK, 0x0400 or 0x0800 otherwise. Later anomalies OR __dcr_ bits into it.
        /// </summary>
        private int _DetailCr;
        private DriverOrProtocol Current_driver;
        /// <summary>
        /// Number set per driver. ExtractReponseIfNeeded tests it to choose the length rule and
        /// where the reply text starts, so drivers sharing a value share those rules.
        /// </summary>
        private int RefDriver;
        /// <summary>
        /// Reply wait in milliseconds. Each driver selection overwrites it, and TimeOut accepts
        /// values from 10 to 30000.
        /// </summary>
        private int _Timeout;
        /// <summary>
        /// Counts consecutive timeouts down from 15, which Open and each exchange without timeout
        /// or system error restore; at 0 Send_Internal sets cs_COMLOST.
        /// </summary>
        private int Timeout_Cpt;
        /// <summary>
        /// Bytes obtained by the latest Read; Analyse_MIMU passes this count to the ASCII view
        /// callback.
        /// </summary>
        private int bytesRead;

        /// <summary>
        /// The order matters: buffers come first, then the port and counters, and only then the
        /// DMAC selection, whose BaudRate assignment needs the port to exist.
        /// </summary>
        public MiComm_2022()
        {
            Initialisation_des_Globales();
            Create_Structures();
            DriverMidi = "DMAC";
        }

        /// <summary>
        /// Returns to the DMAC driver with a cleared status. When the port was open, it is drained,
        /// closed and reopened on the same port name, at the 38400 baud that the DMAC selection set
        /// while it was closed.
        /// </summary>
        public void Reset()
        {
            // The port itself: IsOpen also answers true for SIMULATION, whose port is closed.
            bool open_ = my_SerialPort.IsOpen;
            if (open_)
            {
                // Pending bytes in both directions are dropped and any leftover completion signal
                // cleared, so the next exchange starts clean. The port is closed while the baud
                // rate changes, which BaudRate refuses on an open port.
                my_SerialPort.DiscardInBuffer();
                my_SerialPort.DiscardOutBuffer();
                ewh_SynchroThread.Reset();
                Close();
            }
            // Cleared before the driver change, so afterwards only the outcome of the protocol bit
            // can remain.
            _Status = __RESET_STATUS__;
            DriverMidi = "DMAC";
            if (open_) Open();
        }

        //--------------------------------------------------------------------------------
        // Voila c'est parti pour une convertion de commande assez lourde!
        private const int
            Index_mr = 0, Index_mrz = 1, Index_ms = 2, Index_mbmn = 3, Index_mz = 7,
            Index_am = 8, Index_bp = 9, Index_bn = 10, Index_di = 11, Index_gi = 12,
            Index_wx1 = 13,Index_wl = 14, Index_wx2 = 15, Index_ws = 16, Index_sy = 17,
            Index_ga = 19, Index_gh = 20, Index_ge = 23, Index_gs = 24, Index_gm = 25, Index_gr = 26, 
            Index_dg = 28,
            Index_qp = 32, Index_qx = 33, Index_qb_2 = 34, Index_qb_1 = 35, Index_qv = 36, Base_qv = 85, Index_ql_1 = 37, Index_ql_2 = 38, Index_qa = 39,
            PreRequis_GIQL = 42,
            GI_MAC34 = 6499;

        /// <summary>
        /// Fixed parameters sent with the mb, mbr, mbs, mss and mza commands.
        /// MacConvert_BuildReponse maps the same values back to the names mb, mbr and mbs when it
        /// decodes a ql reply.
        /// </summary>
        const int _param__MB = 9, _param__MBR = 1, _param__MBS = 8, _param__MSS = 1, _param__MZA = 1; // Paramètre subprogramme associé à l'index fondamental

        /// <summary>
        /// Per-model multiplier used in every timing conversion: 50 when f_Mac34orMac23 is true, 10
        /// otherwise.
        /// </summary>
        const int Nppp_Mac23 = 10, Nppp_Mac34 = 50; // Tick time display

        /// <summary>
        /// Used as an 8-bit mask (checksums, QuadChar) and as the full scale of gi percentages. It
        /// is also the upper limit of the dg value and the wx parasite, and the size of
        /// Reception_BRUT.
        /// </summary>
        const int _IMAX_MAC23_ = 255;
        /// <summary>
        /// Error codes that Convert passes to Finalise; BuildCmde and Check_ParamVitesse use other
        /// numbers for specific parameter faults.
        /// </summary>
        private const int __TOOSMALL__ = 2,
                          __UNKNOWN__ = 3,
                          __CMDEERROR__ = 4,
                          __COMMINGSOON__ = 99;

        //--------------------------------------------------------------------------------
        enum MacListeCmde {
            /// <summary>
            /// The member names are the accepted mnemonics, because IsCmde matches lowercase input
            /// against Enum.GetNames, so renaming a member changes the command text. last stands
            /// for "no command", since its four letters can never match a two- or three-char
            /// lookup.
            /// </summary>
            mr = 0, mrz, am, bn, bp,
            di, dg, gi, mb, mbr,
            mbs, mn, msn, mss, mza,
            mzi, wl, wx, ga, gh,
            gf, gt, ge, gs, gm,
            gr, ws, sy, qp, qx,
            ql, qb, qv, qa, sb,
            last
        }

        /// <summary>
        /// Capacity of ListeCmde and ListeTraitement. The longest list built, for qv, takes 17
        /// slots: 16 reads plus the control frame.
        /// </summary>
        const int _MaxElt = 50;
        private string[] ListeCmde;     // Chaine
        /// <summary>
        /// Reply tag per frame: 0 returns the reply as is, -1 ends the list, and any other value
        /// selects a branch of MacConvert_BuildReponse.
        /// </summary>
        private int[] ListeTraitement; // Code
        /// <summary>
        /// Next free slot while a list is built; each Add_ method writes one or more slots and
        /// advances it.
        /// </summary>
        private int IndexListe;      // Nombre de commande
        /// <summary>
        /// Filled once from the names of MacListeCmde, for the lookup in IsCmde.
        /// </summary>
        private string[] ListeMnemo;     // Table de mnemo-commande
        /// <summary>
        /// Index of the frame Convert is sending. MacConvert_BuildReponse writes -1 in the slot
        /// after it to stop the sending loop.
        /// </summary>
        private int idxEmission;   // Pour gerer la boucle d'emission

        /// <summary>
        /// Set by Convert before it sends a frame with a non-zero tag, and cleared by
        /// MacConvert_BuildReponse, which leaves replies raw while it is down.
        /// </summary>
        private bool f_SomeThingToDo;       // drapeau
        /// <summary>
        /// True when the driver is MAC34 and false for MAC23; it selects the wl limit and the Nppp
        /// multiplier.
        /// </summary>
        private bool f_Mac34orMac23;

        /// <summary>
        /// Sign of the last gf speed, recorded by Is_GoodParam; BuildCmde writes F6 when it is
        /// negative and 00 otherwise.
        /// </summary>
        private bool f_SigneGF_IsMinus;
        /// <summary>
        /// Set when an intermediate reply could not be used; while it is set,
        /// MacConvert_BuildReponse answers with the error text only.
        /// </summary>
        private bool f_Need_To_Cancel;
        /// <summary>
        /// Set by the first half of a two-frame query (qb, ql), so the second half can tell that
        /// its partner reply arrived.
        /// </summary>
        private bool f_AllIsCorrect;
        /// <summary>
        /// True until Convert finds two leading chars that parse as a number; the frame builders
        /// add the address prefix only when it is false.
        /// </summary>
        private bool f_NoAdresse;

        /// <summary>
        /// Error text accumulated by the last failed conversion, returned by
        /// Get_Info("ERROR_MACCONVERTER").
        /// </summary>
        private string MacCnv__DetailErreur;
        /// <summary>
        /// Normalised command text, kept for the error messages.
        /// </summary>
        internal string MacCnv__CmdeToConvert;
        /// <summary>
        /// Set for each frame Convert sends; ExtractReponseIfNeeded consumes it to route a MAC
        /// reply through MacConvert_BuildReponse.
        /// </summary>
        private bool f_SendByMacConverter;
        private bool f_SendByMacExpert;
        /// <summary>
        /// Text that replaces RepBrute when MacConvert_BuildReponse returns true.
        /// </summary>
        private string MacCnv__FinalReponse;

        private MacListeCmde _mlc; // Final Enum
        /// <summary>
        /// Partial result carried between frames: the first qb or ql reply, or the chars collected
        /// from the qv reads.
        /// </summary>
        private string MacCnv_En_Attente;

        /// <summary>
        /// Speed word computed by Check_ParamVitesse for gf, or 0 for a zero speed.
        /// </summary>
        private int Param_VVVV;
        /// <summary>
        /// Device address taken from the first two chars of the command, or -1 when there is none.
        /// </summary>
        private int adresseFound;
        /// <summary>
        /// Parsed parameters of the current mnemonic, later rewritten in place into device units.
        /// WhatIsTheTraitement holds the tag of the latest frame whose reply is to be decoded.
        /// </summary>
        private int theFirst_Param, // param 1er
            theSecond_Param,        // param 2nd
            WhatIsTheTraitement;   // les tetes de trame a intercepter

        /// <summary>
        /// First reply byte of the GIQL prerequisite on MAC34, used as the base for the gi value
        /// sent next.
        /// </summary>
        private int Data_giql; // Recupere par la commande start gi
        /// <summary>
        /// The gi percentage, kept until Convert reaches the GI_MAC34 slot.
        /// </summary>
        private int gi_Param;

        /// <summary>
        /// Builds the frame and tag lists and the mnemonic table. Send calls it before the first
        /// Convert, which needs these arrays to exist.
        /// </summary>
        private void Mac23_34Converter()
        {
            f_Need_To_Cancel = false;
            f_SomeThingToDo = false;
            f_Mac34orMac23 = false;
            f_SigneGF_IsMinus = false;

            ListeTraitement = new int[_MaxElt];
            ListeCmde = new string[_MaxElt];
            ListeMnemo = Enum.GetNames(typeof(MacListeCmde));

            idxEmission = 0;
            Init_or_Reinit();
            f_MacConverterIsCreate = true;
        }

        /// <summary>
        /// Clears the per-command state before each conversion. Filling every tag with -1 is what
        /// lets the loop in Convert stop at the first unused slot.
        /// </summary>
        private void Init_or_Reinit()
        {
            MacCnv__DetailErreur = String.Empty;
            MacCnv__CmdeToConvert = String.Empty;
            _mlc = MacListeCmde.last;
            theFirst_Param = 0;
            adresseFound = -1;
            f_NoAdresse = true;

            for (int i = 0; i < _MaxElt; i++) { ListeCmde[i] = ""; ListeTraitement[i] = -1; } // iinitialisation de debut 
            IndexListe = 0; // Nombre de commande interne
            WhatIsTheTraitement = 0;

            Data_giql = 0;
        }

        /// <summary>
        /// Splits a 32-bit value into four chars, most significant byte first; for example
        /// 0x41424344 gives "ABCD". MacConvert_BuildReponse uses it to turn qv replies into text.
        /// </summary>
        private string QuadChar(int Value) // MAC expert please ATTENTION local function
        {
            char[] a = new char[4];

            a[3] = (char)(Value & _IMAX_MAC23_);
            a[2] = (char)((Value >> 8) & _IMAX_MAC23_);
            a[1] = (char)((Value >> 16) & _IMAX_MAC23_);
            a[0] = (char)((Value >> 24) & _IMAX_MAC23_);
            return new string(a);
        }
        //--------------------------------------------------------------------------------
        private bool Is_Memo3Car { get { switch (_mlc) { case MacListeCmde.mrz: case MacListeCmde.mbr: case MacListeCmde.mbs: case MacListeCmde.msn: case MacListeCmde.mss: case MacListeCmde.mza: case MacListeCmde.mzi: return true; } return false; } }
        //--------------------------------------------------------------------------------
        private bool Is_ParamNeed { get { switch (_mlc) { case MacListeCmde.am: case MacListeCmde.bn: case MacListeCmde.bp: case MacListeCmde.dg: case MacListeCmde.gi:
                            case MacListeCmde.wl: case MacListeCmde.wx: case MacListeCmde.ga: case MacListeCmde.gf: case MacListeCmde.gt: case MacListeCmde.sb: return true; } return false; } }
        //--------------------------------------------------------------------------------
        private bool Is_2ndParamNeed { get { switch (_mlc) { case MacListeCmde.wx: case MacListeCmde.gt: return true; } return false; } }
        //--------------------------------------------------------------------------------
        private bool IsParamHexa { get { switch (_mlc) { case MacListeCmde.am: return true; } return false; } }
        //--------------------------------------------------------------------------------
        private int Wl_Max { get { return f_Mac34orMac23 ? 3000 : 1500; } }
        //--------------------------------------------------------------------------------
        private int Gf_Min { get { return f_Mac34orMac23 ? 8 : Index_ql_1; } }
        //--------------------------------------------------------------------------------
        private bool Is_GoodParam(int _theParam, bool _Second = false)
        {
            // First-parameter limits per command. Commands with no case here are rejected, but
            // BuildCmde asks only for commands that take a parameter, and each of them has a case.
            if(!_Second)
            {
                switch (_mlc)
                {
                    case MacListeCmde.am: return (_theParam >= 0) & (_theParam <= 121);
                    // Signed 31-bit range, -0x40000000 to 0x3FFFFFFF.
                    case MacListeCmde.bn: case MacListeCmde.bp: case MacListeCmde.ga: return (_theParam >= -0x40000000) & (_theParam <= 0x3FFFFFFF);
                    case MacListeCmde.dg: return (_theParam >= 0) & (_theParam <= _IMAX_MAC23_);
                    // Negative speeds are checked by their magnitude. As a side effect, the sign
                    // goes to f_SigneGF_IsMinus and the converted magnitude to Param_VVVV.
                    case MacListeCmde.gf: f_SigneGF_IsMinus = _theParam < 0; if (f_SigneGF_IsMinus) _theParam = -_theParam; return Check_ParamVitesse(_theParam);
                    case MacListeCmde.gi: return (_theParam >= 0) & (_theParam <= 100);
                    // Any value in the signed 16-bit range; BuildCmde later keeps only the low 16
                    // bits.
                    case MacListeCmde.gt: return (_theParam >= -32767) & (_theParam <= 32767);
                    case MacListeCmde.wl: return (_theParam >= 6) & (_theParam <= Wl_Max);
                    case MacListeCmde.wx: return (_theParam >= 37) & (_theParam <= 65000);
                    // Only these three rates pass; BuildCmde maps them to 1, 2 and 3.
                    case MacListeCmde.sb: return (_theParam == 9600) | (_theParam == 19200) | (_theParam == 38400);
                }
            }
            else
            {
                switch (_mlc)
                {
                    // Second-parameter limits, asked for only by gt and wx.
                    case MacListeCmde.gt: return (_theParam >= Index_qa) & (_theParam <= 45000);
                    case MacListeCmde.wx: return (_theParam >= 0) & (_theParam <= 9999);
                }
            }

            return false;
        }
        //--------------------------------------------------------------------------------
        private bool Finalise(int _code)
        {
            // An empty detail gets a heading with the command text, while a detail already set is
            // kept, so codes accumulate. A bad first parameter gives "... [0006]", and Convert
            // then appends " [0004]".
            if (String.IsNullOrEmpty(MacCnv__DetailErreur)) { MacCnv__DetailErreur = "!! ?? MacConverter : " + MacCnv__CmdeToConvert + ":"; } // No Detail

            MacCnv__DetailErreur += " [" + _code.ToString("X4") + "]";

            // Setting the converter error bit also makes Set raise the failure bit. The false
            // return lets callers write return Finalise(code).
            Set(Flag.cs_ERRMACCONVERTER);
            Output(MacCnv__DetailErreur);
            return false;
        }
        //--------------------------------------------------------------------------------
        private bool IsAdresse { get { return (!f_NoAdresse); } }
        //--------------------------------------------------------------------------------
        private bool IsCmde(string _the3Chars)
        {
            // Matching is done on lowercase text. A space in third position is dropped, so "gf "
            // is looked up as "gf". Otherwise the three chars are tried first and, on a miss, the
            // first two, so "mrz" matches mrz while "mrq" falls back to mr.
            string _3char_exadecimal = _the3Chars.ToLower();
            if (_the3Chars[2] == ' ') _3char_exadecimal = _3char_exadecimal.Remove(2, 1);

            foreach (string _exadecimal in ListeMnemo) // Recherche du _Mnemo Unique
            {
                if (_exadecimal.CompareTo(_3char_exadecimal) == 0)
                {
                    string _cmdeExadecimal = _exadecimal;
                    // The matched name is parsed back into _mlc, which the switch properties and
                    // BuildCmde read next.
                    _mlc = (MacListeCmde)Enum.Parse(typeof(MacListeCmde), _cmdeExadecimal);
                    return true;
                }
            }
            if (_3char_exadecimal.Length == 3)
            {
                _3char_exadecimal = _3char_exadecimal.Remove(2, 1);
                foreach (string _exadecimal in ListeMnemo) // Recherche du _Mnemo Unique
                {
                    if (_exadecimal.CompareTo(_3char_exadecimal) == 0)
                    {
                        string _cmdeExadecimal = _exadecimal;
                        _mlc = (MacListeCmde)Enum.Parse(typeof(MacListeCmde), _cmdeExadecimal);
                        return true;
                    }
                }

            }
            return false;
        }
        //--------------------------------------------------------------------------------
        private bool BuildCmde(string tramecommande)
        {
            string workstr;
            bool tempFlag;

            // Analyse les arguments trouver le 1er param 

            int startParam = 2;

            // startParam is where the parameter text should begin: 2 chars of mnemonic, plus 2 for
            // an address, plus 1 for a three-letter mnemonic, so "05mrz" gives 5.
            if (!f_NoAdresse) startParam += 2;

            if (Is_Memo3Car) startParam += 1; // Memo de 3 car

            // The " !" that Convert appends sits exactly at startParam only when nothing follows
            // the mnemonic: "mr !" gives 2, equal to startParam, while "05gf 100 !" gives 8
            // against 4.
            tempFlag = (tramecommande.IndexOf(" !") == startParam);   // Cherche le separateur

            // A command that needs a parameter but has none, or that has text but takes none, is
            // rejected here without a detail code; Convert then reports __CMDEERROR__.
            if (Is_ParamNeed == tempFlag)
            {
                return false;
            }
            if (Is_ParamNeed) // Cmde avec parametre
            {
                // workstr starts at the first parameter and still ends with " !", so IndexOf(" ")
                // finds the end of the first number: 3 for "100 !".
                workstr = tramecommande.Substring(startParam).Trim();

                int espaceIndex = workstr.IndexOf(" ");

                // am is read as hexadecimal, every other parameter as decimal.
                if (IsParamHexa)
                {
                    if (!Int32.TryParse(workstr.Substring(0, espaceIndex), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out theFirst_Param))
                    {
                        return Finalise(6); // premier paramètre recherché NOK ! Fin sans traitement
                    }
                }
                else
                {
                    if (!Int32.TryParse(workstr.Substring(0, espaceIndex), out theFirst_Param))
                    {
                        return Finalise(6); // premier paramètre recherché NOK ! Fin sans traitement
                    }
                }

                if (!Is_GoodParam(theFirst_Param))
                {
                    return Finalise(7); // vérifie overange NOK ! Fin sans traitement
                }
                // Keeps the text from the space after the first number, so workstr starts with "
                // !" when no second number follows.
                workstr = workstr.Substring(espaceIndex);    // On se positionne sur les parametres suivants

                tempFlag = (workstr.IndexOf(" !") == 0);     // Cherche le separateur

                // Rejects a missing second parameter for wx and gt, and an extra one for every
                // other command.
                if (Is_2ndParamNeed == tempFlag) // Cmde avec 1 ou 2 parametres SSI  Is_ParamNeed = __TRUE__;
                {
                    return Finalise(8); // deuxieme paramètre= manquant ! Fin sans traitement
                }
                if (Is_2ndParamNeed) // Cmde avec 1 ou 2 parametres SSI  Is_ParamNeed = __TRUE__;
                {
                    workstr = workstr.Trim();

                    espaceIndex = workstr.IndexOf(" ");

                    if (!Int32.TryParse(workstr.Substring(0, espaceIndex), out theSecond_Param))
                    {
                        return Finalise(6); // deuxieme paramètre recherché NOK ! Fin sans traitement
                    }
                    if (!Is_GoodParam(theSecond_Param, _Second: true))
                    {
                        return Finalise(8); // vérifie overange du deuxième NOK ! Fin sans traitement
                    }
                }
            }

            // Each mnemonic becomes one or more frames in ListeCmde, each with its reply tag;
            // parameters are first converted into device units where needed.
            switch (_mlc)
            {
                case MacListeCmde.mr: Add_Commande(Index_mr); break;
                case MacListeCmde.mrz: Add_Commande(Index_mrz); break;
                case MacListeCmde.di: Add_Commande(Index_di); break;
                case MacListeCmde.mn: Add_Commande(Index_mbmn); break;
                case MacListeCmde.msn: Add_Commande(Index_ms); break;
                case MacListeCmde.mzi: Add_Commande(Index_mz); break;

                case MacListeCmde.gh: Add_Commande(Index_gh); break;
                case MacListeCmde.ge: Add_Commande(Index_ge); break;
                case MacListeCmde.gs: Add_Commande(Index_gs); break;
                case MacListeCmde.gm: Add_Commande(Index_gm); break;
                case MacListeCmde.gr: Add_Commande(Index_gr); break;

                case MacListeCmde.ws: Add_Commande(Index_ws); break;
                case MacListeCmde.sy: Add_Commande(Index_sy); break;
                case MacListeCmde.am: Add_Commande(Index_am, theFirst_Param); break;
                case MacListeCmde.bn: Add_Commande(Index_bn, theFirst_Param); break;
                case MacListeCmde.bp: Add_Commande(Index_bp, theFirst_Param); break;
                case MacListeCmde.dg: Add_Commande(Index_dg, theFirst_Param); break;
                case MacListeCmde.mb: Add_Commande(Index_mbmn, _param__MB); break;
                case MacListeCmde.mbr: Add_Commande(Index_mbmn, _param__MBR); break;
                case MacListeCmde.mbs: Add_Commande(Index_mbmn, _param__MBS); break;
                case MacListeCmde.mss: Add_Commande(Index_ms, _param__MSS); break;
                case MacListeCmde.mza: Add_Commande(Index_mz, _param__MZA); break;
                case MacListeCmde.ga: Add_Commande(Index_ga, theFirst_Param); break;
                // On MAC34 the percentage cannot be converted yet. A GIQL request is queued,
                // followed by a GI_MAC34 placeholder whose frame Convert computes after that
                // request's reply.
                case MacListeCmde.gi:
                    if (f_Mac34orMac23)
                    {
                        // On met la trame start gi en preparation d'une demande de GIQL
                        Add_PreRequis(PreRequis_GIQL);
                        Add_Traitement(GI_MAC34);
                        gi_Param = theFirst_Param;
                    }
                    if (!f_Mac34orMac23)
                    {
                        // Other models scale 0..100 % to 0..255 and halve, rounding odd values up:
                        // gi 50 gives 50*255/100 = 127, odd so 129, then 64.
                        theFirst_Param = (theFirst_Param * _IMAX_MAC23_) / 100;
                        if ((theFirst_Param & 1) != 0) theFirst_Param += 2;
                        theFirst_Param /= 2;
                        Add_Commande(Index_gi, theFirst_Param);
                    }
                    break;
                case MacListeCmde.wl:
                    // Turns wl into a tick count. On MAC23, wl 100 gives 100*10*200 = 200000, then
                    // 6000000/200000 = 30, halved to 15. On MAC34 it gives 100*50*200 = 1000000,
                    // then 6, halved to 3.
                    theFirst_Param *= (f_Mac34orMac23 ? Nppp_Mac34 : Nppp_Mac23) * 200; // 200 = Frequence pourcentage
                    theFirst_Param = 6000000 / theFirst_Param;
                    if ((theFirst_Param & 1) != 0) theFirst_Param += 2; // prpfisation au deux supperieur
                    theFirst_Param /= 2;
                    Add_Commande(Index_wl, theFirst_Param);
                    break;
                case MacListeCmde.gf:
                    // gf skips GenereCommande: address, "150000", F6 or 00 for the sign, then
                    // Param_VVVV in four hex digits. gf -100 on MAC23 gives Param_VVVV 24000 and
                    // the frame "150000F65DC0".
                    Add_Commande((IsAdresse ? adresseFound.ToString("D2") : "") + "150000" + (f_SigneGF_IsMinus ? "F6" : "00") + Param_VVVV.ToString("X4"));
                    break;
                case MacListeCmde.sb:
                    // The rate codes 1, 2 and 3 go out with function code 27 (0x1B); sb 19200
                    // without an address gives "1B0000000002".
                    if (theFirst_Param == 9600) Add_Commande(27, 1);
                    if (theFirst_Param == 19200) Add_Commande(27, 2);
                    if (theFirst_Param == 38400) Add_Commande(27, 3);
                    break;
                case MacListeCmde.gt:
                    // The mask turns a negative value into its 16-bit two's complement, so -1
                    // becomes 0xFFFF.
                    theFirst_Param &= 65535;
                    int tempCk = 24000000 / theSecond_Param;
                    if (tempCk < 390)
                    {
                        return Finalise(153); // Chien de garde ! Fin sans traitement
                    }
                    // Trace of gt -1 1000 on MAC23: 24000000/1000 = 24000 passes the test above,
                    // 1000*10 = 10000, 96000000/10000 = 9600, halved to 4800, giving the frame
                    // "1600FFFF12C0".
                    theSecond_Param *= (f_Mac34orMac23 ? Nppp_Mac34 : Nppp_Mac23); // Fin de calcul de ^
                    theSecond_Param = 96000000 / theSecond_Param;
                    if ((theSecond_Param & 1) != 0) theSecond_Param += 2; // prpfisation au deux supperieur
                    theSecond_Param /= 2;
                    Add_Commande((IsAdresse ? adresseFound.ToString("D2") : "") + "1600" + theFirst_Param.ToString("X4") + theSecond_Param.ToString("X4"));
                    break;
                case MacListeCmde.wx:
                    // The test rejects first parameters for which 24000000/p falls below 390, that
                    // is p above 61538: wx 62000 100 gives 387 and code 136.
                    int tempCh = 24000000 / theFirst_Param;
                    if (tempCh < 390)
                    {
                        return Finalise(136); // Chien de garde ! Fin sans traitement
                    }
                    // Trace of wx 1000 100 on MAC23: 1000*10 = 10000, 48000000/10000 = 4800,
                    // halved to 2400. Then 100*8000 = 800000 divided by 2400*120 = 288000 gives 2,
                    // halved to 1, and each value goes out in its own frame.
                    theFirst_Param *= f_Mac34orMac23 ? Nppp_Mac34 : Nppp_Mac23; // Resultat 4 x T_ticks
                    theFirst_Param = 48000000 / theFirst_Param;
                    if ((theFirst_Param & 1) != 0) theFirst_Param += 2; // prpfisation au deux supperieur
                    theFirst_Param /= 2;
                    theSecond_Param *= 8000; // Resultat 4 x T_ticks x Taille mot parasite                  
                    theSecond_Param /= (theFirst_Param * 120); // Fin de calcul de ^

                    if ((theSecond_Param & 1) != 0) theSecond_Param += 2; // prpfisation au deux supperieur
                    theSecond_Param /= 2;

                    // A parasite length still above 255 after halving cannot be sent, and the
                    // conversion stops with code 137.
                    if (theSecond_Param > _IMAX_MAC23_) // 255
                    {
                        return Finalise(137); // Parasite est trop long! Fin sans traitement
                    }

                    Add_Commande(Index_wx1, theFirst_Param);
                    Add_Commande(Index_wx2, theSecond_Param);
                    break;
                // A query sends a frame whose reply is decoded later. ql and qb need two frames
                // each, and their tags tell MacConvert_BuildReponse which half a reply belongs to.
                case MacListeCmde.qp: Add_Traitement(Index_qp); break;
                case MacListeCmde.qa: Add_Traitement(Index_qa); break;
                case MacListeCmde.qx: Add_Traitement(Index_qx); break;
                case MacListeCmde.ql: Add_Traitement(Index_ql_1); Add_Traitement(Index_ql_2); break;
                case MacListeCmde.qb: Add_Traitement(Index_qb_1); Add_Traitement(Index_qb_2); break;
                case MacListeCmde.qv:
                    // Sixteen read frames whose replies collect 64 chars, then a control frame
                    // whose reply completes the qv answer.
                    Add_qv(Base_qv);
                    Add_Traitement(Index_qv); // Fonction de controle
                    break;
                default:
                    // Reached only when _mlc holds a value with no case here, such as last.
                    return Finalise(34);
            }
            return true;
        }
        //--------------------------------------------------------------------------------
        private void Add_Commande(int indexExpert, int _Parametre = 0)
        {
            // Tag 0 means this frame's reply is returned raw rather than decoded.
            ListeTraitement[IndexListe] = 0; // pas de retraitement
            ListeCmde[IndexListe] = GenereCommande(indexExpert, _Parametre);
            IndexListe++;
        }
        //--------------------------------------------------------------------------------
        private void Add_Commande(string _cmde)
        {
            // Frames built by hand (gf, gt) are stored as given, so they must already carry any
            // address prefix.
            ListeTraitement[IndexListe] = 0; // pas de retraitement
            ListeCmde[IndexListe] = _cmde;
            IndexListe++;
        }
        //--------------------------------------------------------------------------------
        private void Add_PreRequis(int _prerequis)
        {
            // The GIQL request goes out as code 42 (0x2A) with sub-index _b06_ (0x40) and a zero
            // parameter, "2A4000000000" without an address. Its tag makes its reply set Data_giql.
            switch (_prerequis)
            {
                case PreRequis_GIQL: // Menu _btnClicked_Mac3X_START_GI: 
                    Int32 Val32;
                    Val32 = 0;
                    ListeTraitement[IndexListe] = _prerequis;
                    ListeCmde[IndexListe] = GenereCommande(_prerequis, _b06_, Val32.ToString("X8"));
                    IndexListe++;
                    break;
            }
        }
        //--------------------------------------------------------------------------------
        private void Add_Traitement(int indexExpert)
        {
            // A non-zero tag routes the frame's reply into MacConvert_BuildReponse.
            ListeTraitement[IndexListe] = indexExpert; // retraitement
            switch (indexExpert)
            {
                // The GI_MAC34 slot gets no frame here; Convert builds it on reaching the slot,
                // once Data_giql has been read.
                case GI_MAC34: break;
                default: ListeCmde[IndexListe] = GenereCommande(indexExpert, 0); break;
            }
            IndexListe++;
        }
        //--------------------------------------------------------------------------------
        private void Add_qv(int _baseTraitement)
        {
            // Slot i reads sub-address i*4 in hex (00, 04, ... 3C) under code 0x29 and is tagged
            // Base_qv+i, from 85 to 100. The first reply restarts the collected text and the
            // others append to it.
            for (int i = 0; i < 16; i++)
            {
                ListeTraitement[IndexListe] = _baseTraitement + i;
                ListeCmde[IndexListe] = (IsAdresse ? adresseFound.ToString("D2") : "") + "29" + (i * 4).ToString("X2") + "00000000";
                IndexListe++;
            }
        }
        //--------------------------------------------------------------------------------
        private string GenereCommande(int index, int Parametre = 0)
        {
            // The int parameter is written as eight hex digits, negative values in two's
            // complement, so -1 gives FFFFFFFF.
            return GenereCommande(index, 0, Parametre.ToString("X8"));
        }
        /// <summary>
        /// Frame layout: an optional two-digit decimal address, the code and the sub-index as two
        /// hex digits each, then the parameter text. wl 15 at address 5 gives "05" "0E" "00"
        /// "0000000F".
        /// </summary>
        private string GenereCommande(int index, int SousIndex, string Param)
        {
            return (IsAdresse ? adresseFound.ToString("D2") : "") + index.ToString("X2") + SousIndex.ToString("X2") + Param;
        }
        //--------------------------------------------------------------------------------
        private bool Check_ParamVitesse(int _valeur)
        {
            // Converts a speed to the Param_VVVV word. On MAC23, 100 gives 48000000/(100*10) =
            // 48000, halved to 24000. The smallest value accepted there is 37, which gives 64865;
            // 36 gives 66667, above 65535, and ends with code 52.
            if (_valeur < 0) return Finalise(48);
            // Zero is valid only for gf, where it means a speed word of 0; for any other command
            // it ends with code 49.
            if (_mlc == MacListeCmde.gf) { if (_valeur == 0) { Param_VVVV = 0; return true; } } // le zéro valide uniquement la gestion d'appel 
            if (_valeur == 0) return Finalise(49);

            // Values above 61538 make this quotient fall under 390 and end with code 50.
            int tempCk = 24000000 / _valeur;
            if (tempCk < 390)
            {
                return Finalise(50); // Chien de garde ! Fin sans traitement
            }
            _valeur *= (f_Mac34orMac23 ? Nppp_Mac34 : Nppp_Mac23); // Chien de garde >= 390 valide la MaJ
            _valeur = 48000000 / _valeur; // Fin de calcul de ^
            if ((_valeur & 1) != 0) _valeur += 2; // prpfisation au deux supperieur
            _valeur >>= 1; // /= 2;
            if ((_valeur == 0) | (_valeur > 65535)) { return Finalise(52); /* Overange */ }

            Param_VVVV = _valeur;

            return true;
        }
        //--------------------------------------------------------------------------------
        private bool Convert(string _cmdeToConvert)
        {
            // Each call starts from cleared lists and flags and reads the driver again, so the
            // MAC23 or MAC34 limits follow the current DriverMidi.
            Init_or_Reinit();

            f_Mac34orMac23 = (DriverMidi == "MAC34");

            bool err = true;
            // Tabs count as spaces, and trimming makes the address, when present, the first two
            // chars.
            string tcmde = _cmdeToConvert.Replace('\t', ' ');
            tcmde = tcmde.Trim();
            MacCnv__CmdeToConvert = tcmde;
            // Mise en forme de tcmde -> Tcmde
            string adresse = String.Empty;
            try
            {
                // With fewer than two chars, Substring throws, and the conversion ends with
                // __TOOSMALL__.
                adresse = tcmde.Substring(0, 2);
            }
            catch
            {
                err = false;
            }
            if (!err) return Finalise(__TOOSMALL__);
            int adresse_;
            // Only two chars that parse as an integer count as an address: "05mr" sets
            // adresseFound to 5, while "mr" leaves f_NoAdresse true.
            if (Int32.TryParse(adresse, out adresse_))
            {

                adresseFound = adresse_;
                f_NoAdresse = false;
            }

            tcmde += " !"; // apres la convertion du param1 l'algo attend un espace separateur
            // An address alone leaves no three characters of mnemonic.
            if (tcmde.Length < (IsAdresse ? 2 : 0) + 3) return Finalise(__TOOSMALL__);
            // The mnemonic is the three chars after the address; IsCmde sets _mlc, which BuildCmde
            // then reads.
            if (!IsCmde(tcmde.Substring((IsAdresse ? 2 : 0), 3))) return Finalise(__UNKNOWN__);
            if (!BuildCmde(tcmde)) { return Finalise(__CMDEERROR__); }; // BUILD !

            f_Need_To_Cancel = false;
            f_AllIsCorrect = false;

            idxEmission = 0;
            // Frames go out in list order, and each reply is handled inside Send_Internal before
            // the next frame is sent. This is what lets the GI_MAC34 slot use the Data_giql that
            // the reply just before it set.
            foreach (string _trame in ListeCmde)
            {
                int idGestionRetour;
                string EnvoiTrame;

                idGestionRetour = ListeTraitement[idxEmission];
                EnvoiTrame = ListeCmde[idxEmission];
                // -1 ends the list, whether it comes from Init_or_Reinit or was written by
                // MacConvert_BuildReponse to cancel the remaining frames.
                if (idGestionRetour == -1) break;

                // The tag is set before sending so that the reply handler knows how to decode the
                // reply.
                if (idGestionRetour != 0) { f_SomeThingToDo = true; WhatIsTheTraitement = idGestionRetour; } // Ce drapeau interviendra au moment de la reception

                switch (idGestionRetour)
                {
                    case GI_MAC34:
                        // With gi 50 and Data_giql 200: 50*200/100 = 100, which is even, halved to
                        // 50, and sent under code 0x0C.
                        gi_Param = gi_Param * Data_giql / 100; // Ajustage en % GI = GIQL x GI
                        if ((gi_Param & 1) != 0) gi_Param += 2; // prpfisation au deux supperieur
                        gi_Param /= 2;
                        EnvoiTrame = GenereCommande(Index_gi, gi_Param);
                        // Clearing the tag sends this frame's reply to the default branch of
                        // MacConvert_BuildReponse, which returns false, so RepBrute keeps the raw
                        // reply.
                        WhatIsTheTraitement = 0;
                        break;
                }
                f_SendByMacConverter = true;
                // Send_Internal starts each frame from a cleared status; the flags of the frames
                // before it are added back, so the mnemonic's status keeps every error.
                uint cumul_ = _Status;
                Send_Internal(EnvoiTrame);
                _Status |= cumul_;
                Set(Flag.cs_MACCONVERTER);
                idxEmission++;
            }
            // Returns true once all frames were attempted; send errors show only in _Status.
            return true;
        }
        //--------------------------------------------------------------------------------
        private bool MacConvert_BuildReponse(string Adr_, string Param_)
        {
            // Receives the first two reply chars as Adr_ and the eight chars from index 3 as
            // Param_. It returns true when MacCnv__FinalReponse should replace RepBrute, and false
            // to keep the raw reply; replies arriving while the flag is down stay raw.
            if (!f_SomeThingToDo) return false; // un drapeau baissé ne laisse pas passer la reponse

            f_SomeThingToDo = false; // ce drapeau correspondant a la premier demande est repris par le driver

            MacCnv__FinalReponse = string.Empty;
            if (!f_Need_To_Cancel) // Choix sur l'envoi de la réponse
            {
                if (!Is(Flag.cs_UNEXPECTED))
                {
                    int Param_32;
                    // Param_ is read as up to eight hex digits; text that does not parse drops to
                    // the error reply at the end.
                    if (Int32.TryParse(Param_, System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out Param_32))// V012
                    {
                        switch (WhatIsTheTraitement)
                        {
                            // With Param_ "000000FF", qp answers "ep 255", qx "ex 000000FF" and qa
                            // "ea 000000FF", each after the address.
                            case Index_qp: MacCnv__FinalReponse = Adr_ + "ep " + Param_32.ToString(""); return true;
                            case Index_qx: MacCnv__FinalReponse = Adr_ + "ex " + Param_32.ToString("X8"); return true;
                            case Index_qa: MacCnv__FinalReponse = Adr_ + "ea " + Param_32.ToString("X8"); return true;

                            // The qb_1 reply is held while the raw reply is kept, and qb_2 then
                            // answers, e.g. "05eb bn:10 bp:20" for the values 10 and 20. A qb_2
                            // reply without its partner falls to the error reply.
                            case Index_qb_1: MacCnv_En_Attente = Adr_ + "eb bn:" + Param_32.ToString(); NbRecepChar = 0; MacCnv__FinalReponse = ""; f_AllIsCorrect = true; return false;
                            case Index_qb_2: { if (f_AllIsCorrect) { MacCnv__FinalReponse = MacCnv_En_Attente + " bp:" + Param_32.ToString(); return true; } } break;// Index_qb_1 a precedé

                            // ql_1 keeps its raw eight hex chars. ql_2 decodes chars 0-1 and 4-7
                            // of that text together with chars 0-1, 2-3, 4, 5 and 6-7 of its own.
                            case Index_ql_1: MacCnv_En_Attente = Param_; NbRecepChar = 0; MacCnv__FinalReponse = ""; f_AllIsCorrect = true; return false;
                            case Index_ql_2:
                                {
                                    if (f_AllIsCorrect)
                                    {
                                        Output(Param_);
                                        int ca;
                                        Int32.TryParse(MacCnv_En_Attente.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ca);
                                        int wo;
                                        Int32.TryParse(MacCnv_En_Attente.Substring(4, 4), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out wo);

                                        int cl_1;
                                        Int32.TryParse(Param_.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out cl_1);
                                        int cl_2;
                                        Int32.TryParse(Param_.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out cl_2);

                                        int bi;
                                        Int32.TryParse(Param_.Substring(4, 1), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bi);
                                        int bj;
                                        Int32.TryParse(Param_.Substring(5, 1), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bj);
                                        int bl;
                                        Int32.TryParse(Param_.Substring(6, 2), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bl);
                                        string _cdp_b3 = bi == 0 ? "n " : "n ";
                                        string _cdp_b1 = "mn";
                                        switch (bj)
                                        {
                                            // bj picks the mode name from the same values used to
                                            // send mb, mbr and mbs; any other value leaves mn.
                                            case _param__MBR: _cdp_b1 = "mbr"; break;
                                            case _param__MBS: _cdp_b1 = "mbs"; break;
                                            case _param__MB: _cdp_b1 = "mb"; break;
                                        }

                                        // Inverse of the gi conversion: 64 gives 64*2*200/255 =
                                        // 100, halved to 50 %.
                                        cl_2 = (cl_2 * 2 * 200) / _IMAX_MAC23_;
                                        if ((cl_2 & 1) != 0) cl_2 += 2; // prpfisation au deux supperieur
                                        cl_2 /= 2;
                                        // Inverse of the wl conversion: ca 15 on MAC23 gives
                                        // 15*10*200 = 30000, then 6000000/30000 = 200, halved to
                                        // 100.
                                        ca *= f_Mac34orMac23 ? Nppp_Mac34 : Nppp_Mac23;
                                        ca *= 200;
                                        ca = 6000000 / ca;
                                        if ((ca & 1) != 0) ca += 2;
                                        ca >>= 1; // /= 2;
                                        // wt uses the raw wo, before wo is converted below, then
                                        // scales by 120/2000 and halves.
                                        cl_1 *= wo;
                                        cl_1 *= 120;
                                        cl_1 /= 2000;
                                        if ((cl_1 & 1) != 0) cl_1 += 2;
                                        cl_1 >>= 1; // /= 2;
                                        // Inverse of the first wx conversion: wo 2400 on MAC23
                                        // gives 24000, then 48000000/24000 = 2000, halved to 1000.
                                        wo *= f_Mac34orMac23 ? Nppp_Mac34 : Nppp_Mac23;
                                        wo = 48000000 / wo;
                                        if ((wo & 1) != 0) wo += 2;
                                        wo >>= 1; // /= 2
                                        MacCnv__FinalReponse = Adr_ + "el " + " wl:" + ca.ToString() + " wh:" + wo.ToString() + " wt:" + cl_1.ToString() + " gi:" + cl_2.ToString() + " dg:" + bl.ToString() + " md:" + _cdp_b3 + _cdp_b1;
                                        return true;
                                    }
                                } break;

                            // The control reply is shown first, then the 64 chars collected from
                            // the sixteen reads; the collection is then emptied for the next qv.
                            case Index_qv: MacCnv__FinalReponse = Adr_ + "ev " + Param_32.ToString("X8") + " " + MacCnv_En_Attente; MacCnv_En_Attente = string.Empty; return true;
                            case Base_qv: // Index_qv:
                                // The first read restarts the collection; tags 86 to 100 append to
                                // it through the default branch.
                                MacCnv_En_Attente = QuadChar(Param_32);
                                NbRecepChar = 0;
                                MacCnv__FinalReponse = ""; return false;
                            case PreRequis_GIQL:
                                Int32 Value;
                                // Only the first two hex chars of the GIQL reply are kept, so
                                // Data_giql lies between 0 and 255.
                                if (Int32.TryParse(Param_.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out Value))
                                {
                                    Data_giql = Value;
                                }
                                return false;
                            default: MacCnv_En_Attente += QuadChar(Param_32); NbRecepChar = 0; MacCnv__FinalReponse = ""; return false;
                        }
                    }
                } // end || Flag.cs_UNEXPECTED
            }
            // Reached when the exchange was cancelled, the reply was flagged unexpected, Param_
            // was not hex, or a second half arrived without its first. Writing -1 after the
            // current slot makes Convert stop after this frame, and the true return puts the error
            // text into RepBrute.
            ListeTraitement[idxEmission + 1] = -1; MacCnv__FinalReponse = " ! MacCnv : erreur trame intermedaire "; f_Need_To_Cancel = true;
            return true;
        }
        //--------------------------------------------------------------------------------

        internal string[] CptName { get => Enum.GetNames(typeof(ComStatCPT)); }

        /// <summary>
        /// Two totals: [0] counts exchanges counted correct, [1] failed ones.
        /// </summary>
        internal int[] OkNok { get => _shortCpt; }

        /// <summary>
        /// Raw counters, indexed by ComStatCPT.
        /// </summary>
        internal int[] Cpt { get => _cptBrut; }

        internal void ResetStatistique() => RazCpt();

        private const int __ok__ = 0;
        private const int __nok__ = 1;

        private const int __I_TotalSend__ = 0, __I_Correct__ = 1, __I_Failed__ = 2,
                          __I_TimeOut__ = 3, __I_BadLng__ = 4, __I_BadChk__ = 5,
                          __I_EmissFailed__ = 6, __I_OpenFailed__ = 7, __I_CloseFailed__ = 8,
                          __I_ReadFailed__ = 9;
        private const int __I_DBG__ = 10, __I_WWH__ = __I_DBG__, __I_SWH__ = __I_DBG__,
                          __I_MTO__ = __I_DBG__, __I_ENC__ = __I_DBG__, __I_DWH__ = __I_DBG__;

        string[] ListeOfCptName;
        int[] _cptBrut;
        int[] _shortCpt;
        /// <summary>
        /// Current state of the frame analysers, one of the __WAIT consts. Send_Internal, and the
        /// end of some analysers, put it back to __WAITACK_.
        /// </summary>
        private int Etat_Reception;
        /// <summary>
        /// Status byte caught by Analyse_XOFFETENDU; the other two XON analysers copy it to _X_Etat
        /// without changing it.
        /// </summary>
        private int XoffState;
        /// <summary>
        /// Number of counters, taken from the ComStatCPT names.
        /// </summary>
        private int NbCpt;

        /// <summary>
        /// Bytes the analysers recognise. STX, ETX, ACK, NACK, CR, LF and space carry their ASCII
        /// values; __PROMPT__ is '&gt;' and __MISTAKE__ is '!'.
        /// </summary>
        private const int __STX__ = 0X02;
        private const int __ETX__ = 0x03;
        private const int __ACK__ = 0x06;
        private const int __NACK__ = 0x15;
        private const int __XOFF__ = 0x13;
        private const int __XOFFERR__ = 0x18;
        private const int __XON__ = 0x1A;
        private const int __XONERREUR__ = 0x17;
        private const int __PROMPT__ = 0x3E;
        private const int __MISTAKE__ = 0x21;
        private const int __SPACE__ = 0X20;
        private const int __CR__ = 0x0D;
        private const int __LF__ = 0x0A;
        /// <summary>
        /// Cap for the MIBL analyser: once 16 chars are stored, each later char overwrites the
        /// sixteenth position.
        /// </summary>
        private const int __LG_TRAMEMIBL__ = 16;

        /// <summary>
        /// Reply cap of the XON-ended analysers, and the longest frame length
        /// ExtractReponseIfNeeded accepts; Reception_BRUT (255) keeps room for the closing NUL.
        /// </summary>
        private const int __LG_TRAMEXONXOFF__ = 230; // 200 + Pub

        /// <summary>
        /// One bit per Flag, with __b_Set_FAILED__ as the summary bit that Set maintains. Each
        /// __b_Rst_ value is the complement of its __b_Set_ partner and clears that bit.
        /// </summary>
        private const uint __b_Set_REPONSE__ = 0x0001;
        private const uint __b_Set_MACCONVERTER__ = 0x0002;
        private const uint __b_Set_OVERANGE__ = 0x0004;
        private const uint __b_Set_PORTNAME__ = 0x0008;
        private const uint __b_Set_PROTOCOLE__ = 0x0010;
        private const uint __b_Set_BAUDRATE__ = 0x0020;
        private const uint __b_Set_ERRMACCONVERTER__ = 0x0040;
        private const uint __b_Set_CLOSE__ = 0x0080;
        private const uint __b_Set_OPEN__ = 0x0100;
        private const uint __b_Set_ERROR_LNG__ = 0x0200;
        private const uint __b_Set_ERROR_CHK__ = 0x0400;
        private const uint __b_Set_UNEXPECTED__ = 0x0800;
        private const uint __b_Set_SYSTEM_ERROR__ = 0x1000;
        private const uint __b_Set_TIMEOUT__ = 0x2000;
        private const uint __b_Set_COMLOST__ = 0x4000;
        private const uint __b_Set_FAILED__ = 0x8000;

        private const uint __b_Rst_REPONSE__ = 0xFFFFFFFE;
        private const uint __b_Rst_TIMEOUT__ = 0xFFFFDFFF;
        private const uint __b_Rst_SYSTEM_ERROR__ = 0xFFFFEFFF;
        private const uint __b_Rst_UNEXPECTED__ = 0xFFFFF7FF;
        private const uint __b_Rst_COMLOST__ = 0xFFFFBFFF;
        private const uint __b_Rst_ERROR_LNG__ = 0xFFFFFDFF;
        private const uint __b_Rst_ERROR_CHK__ = 0xFFFFFBFF;
        private const uint __b_Rst_OVERRANGE__ = 0xFFFFFFFB;
        private const uint __b_Rst_MACCONVERTER__ = 0xFFFFFFFD;
        private const uint __b_Rst_ERRMACCONVERTER__ = 0xFFFFFFBF;
        private const uint __b_Rst_OPEN__ = 0xFFFFFEFF;
        private const uint __b_Rst_CLOSE__ = 0xFFFFFF7F;
        private const uint __b_Rst_PROTOCOLE__ = 0xFFFFFFEF;
        private const uint __b_Rst_PORTNAME__ = 0xFFFFFFF7;
        private const uint __b_Rst_BAUDRATE__ = 0xFFFFFFDF;
        private const uint __b_Rst_FAILED__ = 0xFFFF7FFF;

        /// <summary>
        /// Zeroes every raw counter and both totals; exposed as ResetStatistique.
        /// </summary>
        private void RazCpt()
        {
            for (int t = 0; t < NbCpt; t++)
            {
                _cptBrut[t] = 0;
            }
            _shortCpt[0] = 0;
            _shortCpt[1] = 0;
        }

        /// <summary>
        /// Allocates BUFCOM and Reception_BRUT and sets reception state and option flags to their
        /// start values. f_OutputIsUsed goes false here, so a new instance starts with Output
        /// silent.
        /// </summary>
        private void Initialisation_des_Globales()
        {
            f_RecepIsDone = false;

            Idx_BufCom = 0;
            Cpt_BufCom = _MAXCOUNT_;
            Idx_Analyse = 0;
            Reception_BRUT = new char[_IMAX_MAC23_];
            BUFCOM = new byte[_MAXCOUNT_];

            // TOUT mettre a zéro
            f_OutputIsUsed = false;

            f_SystemError = false;
            f_TimeOutError = false;
            f_TrameEWU = false;

            f_BaudRateFailed = false;
            f_PortNameFailed = false;
            f_ProtocoleFailed = false;
            f_CloseFailed = false;
            f_ContextIsMac = false;
            f_Need_Check_LG_CHK = false;
            f_MacConverterIsCreate = false;
            f_Serimer__CmdeQ = false;
            f_ViewASCII = false;
            f_RecepIsDone = false;
            Timeout_Cpt = 0x0F;// 14. + un 0 en sortie = 15.
            XoffState = 0;
            // The first byte of any reply is analysed as the expected ACK.
            Etat_Reception = __WAITACK_;
        }

        private void Create_Structures()
        {
            // The counter arrays are sized from ComStatCPT, so NbCpt follows that enum.
            ListeOfCptName = Enum.GetNames(typeof(ComStatCPT));
            NbCpt = ListeOfCptName.Length;
            _cptBrut = new int[NbCpt];
            _shortCpt = new int[2];

            // Port defaults are 115200 baud, no parity, 8 data bits and one stop bit; the DMAC
            // selection right after construction changes the rate to 38400.
            my_SerialPort = new SerialPort("none", _BAUDRATE_, Parity.None, 8, StopBits.One);
            ewh_SynchroThread = new EventWaitHandle(false, EventResetMode.AutoReset);
            RazCpt();
            _Timeout = __TIMEOUT_DEFAUT__;
            // An empty callback is installed so that Analyse_MIMU can call the display delegate
            // without a null check.
            Set_PtrAsciiViewDisplay(PlaceHolder_AsciiViewDisplay);
        }

        private void Set(Flag whatToDo, bool state_ = true)
        {
            // The failure bit is removed first and recomputed at the end, so it matches the bits
            // present after this change.
            _Status &= __b_Rst_FAILED__;
            switch (whatToDo)
            {
                case Flag.cs_REPONSE: _Status = (state_ ? _Status | __b_Set_REPONSE__ : _Status & __b_Rst_REPONSE__); break;
                case Flag.cs_MACCONVERTER: _Status = (state_ ? _Status | __b_Set_MACCONVERTER__ : _Status & __b_Rst_MACCONVERTER__); break;
                case Flag.cs_TIMEOUT: _Status = (state_ ? _Status | __b_Set_TIMEOUT__ : _Status & __b_Rst_TIMEOUT__); break;
                case Flag.cs_SYSTEM: _Status = (state_ ? _Status | __b_Set_SYSTEM_ERROR__ : _Status & __b_Rst_SYSTEM_ERROR__); break;
                case Flag.cs_UNEXPECTED: _Status = (state_ ? _Status | __b_Set_UNEXPECTED__ : _Status & __b_Rst_UNEXPECTED__); break;
                case Flag.cs_COMLOST: _Status = (state_ ? _Status | __b_Set_COMLOST__ : _Status & __b_Rst_COMLOST__); break;
                case Flag.cs_ERRLNG: _Status = (state_ ? _Status | __b_Set_ERROR_LNG__ : _Status & __b_Rst_ERROR_LNG__); break;
                case Flag.cs_ERRCHK: _Status = (state_ ? _Status | __b_Set_ERROR_CHK__ : _Status & __b_Rst_ERROR_CHK__); break;
                case Flag.cs_OVERRANGE: _Status = (state_ ? _Status | __b_Set_OVERANGE__ : _Status & __b_Rst_OVERRANGE__); break;
                case Flag.cs_ERRMACCONVERTER: _Status = (state_ ? _Status | __b_Set_ERRMACCONVERTER__ : _Status & __b_Rst_ERRMACCONVERTER__); break;
                case Flag.cs_BAUDRATE: _Status = (state_ ? _Status | __b_Set_BAUDRATE__ : _Status & __b_Rst_BAUDRATE__); break;
                case Flag.cs_PORTNAME: _Status = (state_ ? _Status | __b_Set_PORTNAME__ : _Status & __b_Rst_PORTNAME__); break;
                case Flag.cs_PROTOCOLEFAILED: _Status = (state_ ? _Status | __b_Set_PROTOCOLE__ : _Status & __b_Rst_PROTOCOLE__); break;
                case Flag.cs_CLOSE: _Status = (state_ ? _Status | __b_Set_CLOSE__ : _Status & __b_Rst_CLOSE__); break;
                case Flag.cs_OPEN: _Status = (state_ ? _Status | __b_Set_OPEN__ : _Status & __b_Rst_OPEN__); break;
            }
            if (_Status == __b_Set_FAILED__ | _Status == 32769 | _Status == 32770 | _Status == 32771)
            {
                _Status &= __b_Rst_FAILED__;
            }
            // Any bit other than reply (1) and converter (2) marks failure: a reply with a
            // timeout, 0x2001, becomes 0xA001, while reply plus converter, 3, stays 3.
            if (_Status > 3) { _Status |= __b_Set_FAILED__; }
        }

        /// <summary>
        /// Clears one flag bit; this overload is distinct from the public Reset().
        /// </summary>
        private void Reset(Flag whatToDo) => Set(whatToDo, state_: false);

        /// <summary>
        /// True only when the flag's bit is set. Flags with no case here, such as cs_OPEN or
        /// cs_OVERRANGE, always read false.
        /// </summary>
        private bool Is(Flag whatToDo)
        {
            uint _workstatus;

            switch (whatToDo)
            {
                case Flag.cs_TIMEOUT: _workstatus = __b_Set_TIMEOUT__; break;
                case Flag.cs_SYSTEM: _workstatus = __b_Set_SYSTEM_ERROR__; break;
                case Flag.cs_PROTOCOLEFAILED: _workstatus = __b_Set_PROTOCOLE__; break;
                case Flag.cs_COMLOST: _workstatus = __b_Set_COMLOST__; break;
                case Flag.cs_ERRLNG: _workstatus = __b_Set_ERROR_LNG__; break;
                case Flag.cs_ERRCHK: _workstatus = __b_Set_ERROR_CHK__; break;
                case Flag.cs_REPONSE: _workstatus = __b_Set_REPONSE__; break;
                case Flag.cs_UNEXPECTED: _workstatus = __b_Set_UNEXPECTED__; break;
                case Flag.cs_MACCONVERTER: _workstatus = __b_Set_MACCONVERTER__; break;
                default: return false;
            }

            return ((_Status & _workstatus) == _workstatus);

        }

        /// <summary>
        /// _Status uses no bit above 0x8000, so the int cast stays positive.
        /// </summary>
        public int Status { get => (int)_Status; }

        public int X_Etat { get => _X_Etat; }

        public int DetailCr { get => _DetailCr; }

        /// <summary>
        /// Reads back the enum name of the current driver, e.g. "MAC34", or "Unknow" after a
        /// rejected name; writing it reconfigures the driver.
        /// </summary>
        public string DriverMidi 
        {
            get 
            { 
                return Current_driver.ToString(); 
            }

            set
            {
                CheckAndSet_Current_Driver(value);
            }
        }

        /// <summary>
        /// RefDriver of the current driver.
        /// </summary>
        internal int MiShellDriver { get => RefDriver; }

        private void CheckAndSet_Current_Driver(string driver_)
        {
            // Each recognised name sets the analyser, the length and checksum switch, the MAC
            // context, RefDriver, the timeout and a default baud rate. The baud assignment fails
            // while IsOpen is true, which keeps the old rate and sets cs_BAUDRATE.
            f_ProtocoleFailed = false;

            // Names are matched without regard to case, so "mac34" selects MAC34.
            driver_ = driver_.ToUpper();

            if (driver_.CompareTo("SM4F") == 0)
            {
                Current_driver = DriverOrProtocol.SM4F;
                RefDriver = 9074;
                DelegateSur_Analyse = Analyse_XON_XONERREUR;
                f_Need_Check_LG_CHK = true;
                f_ContextIsMac = false;
                _Timeout = __TIMEOUT_DEFAUT__;
                BaudRate = "9600";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("XON") == 0)
            {
                Current_driver = DriverOrProtocol.XON;
                RefDriver = 9062;
                DelegateSur_Analyse = Analyse_XOFFETENDU;
                f_Need_Check_LG_CHK = true;
                f_ContextIsMac = false;
                _Timeout = __TIMEOUT_DEFAUT__;
                BaudRate = "9600";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("MIMU") == 0)
            {
                Current_driver = DriverOrProtocol.MIMU;
                RefDriver = 9244;
                DelegateSur_Analyse = Analyse_MIMU;
                f_Need_Check_LG_CHK = false;
                f_ContextIsMac = false;
                _Timeout = __TIMEOUT_DEFAUT__;
                BaudRate = "115200";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("MIBL") == 0)
            {
                Current_driver = DriverOrProtocol.MIBL;
                RefDriver = 9245;
                DelegateSur_Analyse = Analyse_MIBL0505;
                f_Need_Check_LG_CHK = false;
                f_ContextIsMac = false;
                _Timeout = __TIMEOUT_DEFAUT__;
                BaudRate = "115200";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("MIP") == 0)
            {
                Current_driver = DriverOrProtocol.MIP;
                RefDriver = 9246;
                DelegateSur_Analyse = Analyse_XOFFETENDU;
                f_Need_Check_LG_CHK = true;
                f_ContextIsMac = false;
                _Timeout = __TIMEOUT_DEFAUT__;
                BaudRate = "115200";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("DMAC") == 0)
            {
                Current_driver = DriverOrProtocol.DMAC;
                RefDriver = 9243;
                DelegateSur_Analyse = Analyse_XOFFETENDU;
                f_Need_Check_LG_CHK = true;
                f_ContextIsMac = false;
                _Timeout = __TIMEOUT_DEFAUT__;
                BaudRate = "38400";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("BMAC") == 0)
            {
                Current_driver = DriverOrProtocol.BMAC;
                RefDriver = 9243;
                DelegateSur_Analyse = Analyse_XOFFETENDU;
                f_Need_Check_LG_CHK = true;
                f_ContextIsMac = false;
                _Timeout = 5000;
                BaudRate = "38400";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("BOOT") == 0)
            {
                Current_driver = DriverOrProtocol.BOOT;
                DelegateSur_Analyse = Analyse_XOFFXON;
                f_Need_Check_LG_CHK = true;
                f_ContextIsMac = false;
                RefDriver = 9062;
                _Timeout = 1000;
                BaudRate = "115200";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("MAC23") == 0)
            {
                Current_driver = DriverOrProtocol.MAC23;
                DelegateSur_Analyse = Analyse_XON_XONERREUR;
                f_Need_Check_LG_CHK = true;
                f_ContextIsMac = true;
                RefDriver = 9138;
                _Timeout = __TIMEOUT_MAC23__;
                BaudRate = "38400";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("MAC34") == 0)
            {
                Current_driver = DriverOrProtocol.MAC34;
                DelegateSur_Analyse = Analyse_XON_XONERREUR;
                f_Need_Check_LG_CHK = true;
                f_ContextIsMac = true;
                RefDriver = 9142;
                _Timeout = __TIMEOUT_MAC23__;
                BaudRate = "38400";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("SERIMER") == 0)
            {
                Current_driver = DriverOrProtocol.SERIMER;
                DelegateSur_Analyse = Analyse_ACK_SERIMER;
                f_Need_Check_LG_CHK = true;
                f_ContextIsMac = false;
                RefDriver = 9146;
                _Timeout = __TIMEOUT_DEFAUT__;
                BaudRate = "9600";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("MICROMAC17") == 0)
            {
                Current_driver = DriverOrProtocol.MICROMAC17;
                DelegateSur_Analyse = Analyse_XOFFETENDU;
                f_Need_Check_LG_CHK = true;
                f_ContextIsMac = false;
                RefDriver = 9243;
                _Timeout = 5000;
                BaudRate = "38400";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("DPM8600") == 0)
            {
                Current_driver = DriverOrProtocol.DPM8600;
                DelegateSur_Analyse = Analyse_DPM8600;
                f_Need_Check_LG_CHK = false;
                f_ContextIsMac = false;
                RefDriver = 8600;
                _Timeout = __TIMEOUT_DEFAUT__;
                BaudRate = "9600";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("MACEXPERT") == 0)
            {
                Current_driver = DriverOrProtocol.MACEXPERT;
                DelegateSur_Analyse = Analyse_XON_XONERREUR;
                f_Need_Check_LG_CHK = true;
                f_ContextIsMac = false;
                RefDriver = 3842;
                _Timeout = __TIMEOUT_MAC23__;
                BaudRate = "38400";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else if (driver_.CompareTo("SIMULATION") == 0)
            {
                // SIMULATION has no analyser; Send_Internal and Close return before touching the
                // port for it.
                Current_driver = DriverOrProtocol.SIMULATION;
                DelegateSur_Analyse = null;
                f_Need_Check_LG_CHK = false;
                f_ContextIsMac = false;
                RefDriver = 0;
                _Timeout = __TIMEOUT_DEFAUT__;
                BaudRate = "9600";
                Reset(Flag.cs_PROTOCOLEFAILED);
            }
            else
            {
                // An unknown name keeps the analyser, baud rate and timeout of the previous driver
                // but sets Current_driver to Unknow. Open then stops before opening, and
                // Formattage builds an empty frame for it.
                f_ProtocoleFailed = true;
                Current_driver = DriverOrProtocol.Unknow;
                Set(Flag.cs_PROTOCOLEFAILED);
            }
        }

        public int Close()
        {
            // Empêche l'erreur d'accès en rqce sur appstate pow
            if (Current_driver == DriverOrProtocol.SIMULATION)
            {
                return __RESET_STATUS__;
            }

            // The handler is detached first, so no DataReceived callback runs during or after the
            // close.
            my_SerialPort.DataReceived -= Reception;

            f_CloseFailed = false;
            try
            {
                my_SerialPort.Close();
            }
            catch { f_CloseFailed = true; }
            // cs_CLOSE is set on failure and cleared on success; a failed close counts in c_fd.
            Set(Flag.cs_CLOSE, f_CloseFailed);
            if (f_CloseFailed) _cptBrut[(int)ComStatCPT.c_fd]++;

            return (int)_Status;
        }

        public int Open(string driver_, string portname_, string baudrate_)
        {
            // Every open starts from a cleared status; opening SIMULATION again does nothing else.
            _Status = __RESET_STATUS__;
            // Restores the consecutive-timeout countdown for the new session.
            Timeout_Cpt = 15;
            if (Current_driver == DriverOrProtocol.SIMULATION && string.Compare(driver_, "SIMULATION", true) == 0)
            {
                return __RESET_STATUS__;
            }
            // An open port is closed first; if that fails, the close-failure status is returned
            // and nothing else changes.
            if (IsOpen)
            {
                Close();
                if (f_CloseFailed) { return (int)_Status; }
            }

            // The receive buffer and its cursors are cleared, so no byte from the previous session
            // is analysed.
            for (int i = 0; i < _MAXCOUNT_; i++) BUFCOM[i] = 0x00;
            Idx_BufCom = 0;
            Cpt_BufCom = _MAXCOUNT_;
            Idx_Analyse = 0;
            // The handler is added on every open and removed on close, and first removed here in
            // case an earlier open failed, so it is attached once per open port.
            my_SerialPort.DataReceived -= Reception;
            my_SerialPort.DataReceived += new SerialDataReceivedEventHandler( Reception );
            // Port name first, then driver, then baud, so baudrate_ overwrites the driver's
            // default rate. The shorter overloads pass the current BaudRate, read before the
            // driver changes, so Open("MIBL") after 38400 keeps 38400 instead of MIBL's 115200.
            PortName = portname_;
            DriverMidi = driver_;
            BaudRate = baudrate_;

            // A rejected name or rate returns here, with its bit in the status, before the port is
            // opened.
            if (f_BaudRateFailed | f_PortNameFailed | f_ProtocoleFailed) { return (int)_Status; }

            f_OpenFailed = false;
            try
            {
                my_SerialPort.Open();
            }
            catch { f_OpenFailed = true; }
            // cs_OPEN stays clear on success, so a successful Open returns 0; a failed open counts
            // in o_fd.
            Set(Flag.cs_OPEN, f_OpenFailed);
            if (f_OpenFailed)
            {
                _cptBrut[(int)ComStatCPT.o_fd]++;
            }
            return (int)_Status;
        }

        public int Open(string driver_, string portname_) => Open(driver_, portname_, BaudRate);

        public int Open(string driver_) => Open(driver_, PortName, BaudRate);

        public int Open() => Open(DriverMidi, PortName, BaudRate);

        public string PortName
        {
            get => my_SerialPort.PortName;
            set
            {
                // SerialPort refuses a new name while the port is open; that, or an invalid name,
                // sets cs_PORTNAME and keeps the old name.
                f_PortNameFailed = false;
                try
                {
                    my_SerialPort.PortName = value;
                }
                catch { f_PortNameFailed = true; };
                Set(Flag.cs_PORTNAME, f_PortNameFailed);
            }
        }

        public string BaudRate
        {
            get => my_SerialPort.BaudRate.ToString();
            set
            {
                f_BaudRateFailed = false;
                // Rates change only while IsOpen is false. A value that is not an integer, or that
                // SerialPort rejects, also sets cs_BAUDRATE and keeps the current rate.
                if (!IsOpen)
                {
                    int temp;
                    if (Int32.TryParse(value, out temp))
                    {
                        try
                        {
                            my_SerialPort.BaudRate = temp;
                        }
                        catch { f_BaudRateFailed = true; }
                    }
                    else { f_BaudRateFailed = true; }
                }
                else { f_BaudRateFailed = true; }
                Set(Flag.cs_BAUDRATE, f_BaudRateFailed);
            }
        }

        public int TimeOut
        {
            get => _Timeout;
            set
            {
                // Values outside 10..30000 ms leave the timeout unchanged and set cs_OVERRANGE; a
                // later driver selection overwrites any value set here.
                if (value >= __TIMEOUT_MIN__ & value <= __TIMEOUT_MAX__)
                {
                    _Timeout = value;
                    Reset(Flag.cs_OVERRANGE);
                }
                else { Set(Flag.cs_OVERRANGE); }
            }
        }

        /// <summary>
        /// Text left by the last exchange that reached extraction; ExtractReponseIfNeeded decides
        /// the cases that leave it untouched.
        /// </summary>
        public string Reponse { get => RepBrute; }

        public bool IsOpen
        {
            get
            {
                // Empêche l'erreur d'accès en rqce sur appstate pow
                if (Current_driver == DriverOrProtocol.SIMULATION) { return true; }
                // For every driver other than SIMULATION, this is the real port state.
                return my_SerialPort.IsOpen;              
            }
        }

        internal void ReinitRepBrute()
        {
            // Eight spaces, one more than the no-reply text that ExtractReponseIfNeeded writes.
            RepBrute = "        ";
        }

        internal void SetViewAscii(bool value) => f_ViewASCII = value;

        /// <summary>
        /// Replaces the callback that Analyse_MIMU uses to show received bytes.
        /// </summary>
        internal void Set_PtrAsciiViewDisplay(PtrDisplay.TypeDelegate_AsciiViewDisplay _unpointeur) => DelegateSur_AsciiViewDisplay = _unpointeur;

        public static string Identity { get => NameVersion; }

        public string Get_Info(string about_)
        {
            // Topics are matched without regard to case; an unknown topic returns "??".
            if (about_.ToUpper().CompareTo("IDENTITY") == 0) { return NameVersion; }
            else if (about_.ToUpper().CompareTo("DRIVER") == 0) { return "MIBL DMAC BMAC MICROMAC17 MAC23 MAC34 MIMU MIP"; }
            else if (about_.ToUpper().CompareTo("DRVMIDI") == 0) { return "XON MIMU MIBL MIP DMAC BMAC BOOT MAC23 MAC34 SM4F SERIMER MICROMAC17 DPM8600 MACEXPERT SIMULATION"; }
            else if (about_.ToUpper().CompareTo("PORT") == 0)
            {
                // Names come from SerialPort.GetPortNames and are joined by single spaces.
                string[] valid_port_name = SerialPort.GetPortNames();
                string valid_list=string.Empty;
                foreach (string _portname in valid_port_name)
                {
                    valid_list += " " + _portname;
                }
                return valid_list.Trim();
            }
            else if (about_.ToUpper().CompareTo("BAUD") == 0)
            {
                // Baud list
                string BaudList = "MIBL=115200";
                BaudList += ";" + "DMAC=38400 9600 19200 115200";
                BaudList += ";" + "BMAC=38400 9600 19200 115200";
                BaudList += ";" + "MICROMAC17=38400 9600 19200 115200";
                BaudList += ";" + "MAC23=38400 9600 19200";
                BaudList += ";" + "MAC34=38400 9600 19200";
                BaudList += ";" + "MINU=115200";
                BaudList += ";" + "MIP=115200";
                return BaudList;
            }
            else if (about_.ToUpper().CompareTo("ERROR_MACCONVERTER") == 0) { return MacCnv__DetailErreur; }
            else if (about_.ToUpper().CompareTo("?") == 0) return "GetInfo topics: IDENTITY DRIVER PORT BAUD ERROR_MACCONVERTER"; else return "??";
        }

        /////////////////////////////////   SEND  //////

        public int Send(string commande_)
        {
            // MAC drivers take mnemonics. Text containing "~MacroMac" has the marker removed and
            // is sent as a raw frame; anything else goes through the converter, which is built on
            // first use.
            if (f_ContextIsMac)
            {
                if(commande_.Contains("~MacroMac"))
                {
                    commande_ = commande_.Replace("~MacroMac", "");
                    Send_Internal(commande_);
                }
                else
                {
                    if (!f_MacConverterIsCreate) Mac23_34Converter();
                    // Cleared here because Convert merges the statuses of its frames and must not
                    // inherit an earlier status.
                    _Status = __RESET_STATUS__;
                    Convert(commande_); // !!! APPEL USUEL PAR APPLICATION
                }
            }
            else
            {
                // Other drivers clear the previous reply before sending, so a failed exchange
                // leaves Reponse empty.
                RepBrute = string.Empty;
                f_SendByMacConverter = false;
                Send_Internal(commande_); // !!! APPEL USUEL PAR APPLICATION
            }
            // Status is read after everything the chosen path did, e.g. 0x8100 when the port was
            // not open.
            return Status;
        }

        /// <summary>
        /// Sends the command, copies Reponse into retour_, and returns the status from Send.
        /// </summary>
        public int Dialog(string commande_, ref string retour_)
        {
            int retourDuStatut = Send(commande_);
            retour_ = Reponse;
            return retourDuStatut;
        }

        private int Send_Internal(string data)
        {
            // Each frame starts with a cleared status. A closed port reports cs_OPEN together with
            // the failure bit, 0x8100, and no counter moves.
            _Status = __RESET_STATUS__;

            if (!IsOpen)
            {
                Set(Flag.cs_OPEN);
                RepBrute = String.Empty;
                return Status;
            }

            // Empêche l'erreur d'accès en rqce sur appstate pow
            if (Current_driver == DriverOrProtocol.SIMULATION)
            {
                return Status;
            }

            // Only real sends are counted; the closed-port and SIMULATION returns above count
            // nothing.
            _cptBrut[(int)ComStatCPT.TotalSend]++;

            // SERIMER necessite une commande en QSSSSUA seul celeci est verifié
            if (Current_driver == DriverOrProtocol.SERIMER)
            {
                // For SERIMER, the third char decides whether the analyser waits for a data reply
                // after the ACK; a 'Q' in that position makes it wait.
                if (data.Length > 2)
                {
                    f_Serimer__CmdeQ = data[2] == 'Q';
                }
            }

            // Reception state is reset before the writer thread starts, so this reply is analysed
            // from the start of BUFCOM in state __WAITACK_.
            Idx_Analyse = 0;
            idx_ReceptionBRUT = 0;
            f_TrameEWU = false;
            Idx_BufCom = 0;
            Etat_Reception = __WAITACK_;
            NbRecepChar = 0;
            // The write and the wait for the reply run on a new thread each time; the Join below
            // makes Send block its caller until that thread ends.
            SendThread = new System.Threading.Thread(Emission_Thread);
            SendThread.Start(Formattage(data));

            // The emission thread waits up to _Timeout (30000 ms at most) after its write, so the
            // join allows that plus 10 s; expiry is treated as a system error.
            if (!SendThread.Join(_Timeout + 10000))
            {
                f_SystemError = true;
            }

            // A write failure or an expired join counts as a failure and is reported as a system
            // error with the link lost, while timeout and unexpected are cleared.
            if (f_SystemError)
            {
                f_SystemError = false;
                _cptBrut[(int)ComStatCPT.Failed]++;
                _shortCpt[1]++;
                Set(Flag.cs_SYSTEM);
                Set(Flag.cs_COMLOST);
                Reset(Flag.cs_TIMEOUT);
                Reset(Flag.cs_UNEXPECTED);
                NbRecepChar = 0;
                ExtractReponseIfNeeded();
                return (int)_Status;
            }
            // No reply in time counts as a failure and a timeout; cs_COMLOST follows from the
            // countdown below.
            if (f_TimeOutError)
            {
                f_TimeOutError = false;
                _cptBrut[(int)ComStatCPT.Failed]++;
                _shortCpt[1]++;
                Set(Flag.cs_TIMEOUT);

                // Each timeout decrements the countdown, and earlier ones clear cs_COMLOST. After
                // 15 in a row it reaches 0 and sets cs_COMLOST, which stays set on further
                // timeouts.
                Set(Flag.cs_COMLOST, (--Timeout_Cpt <= 0));

                Reset(Flag.cs_SYSTEM);
                Reset(Flag.cs_UNEXPECTED);
                NbRecepChar = 0;
                ExtractReponseIfNeeded();
                return (int)_Status;
            }

            // A reply carrying an error still completes the exchange. It counts as failed and sets
            // cs_UNEXPECTED below, so ExtractReponseIfNeeded then leaves Reponse untouched.
            if (f_TrameEWU)
            {
                _cptBrut[(int)ComStatCPT.Failed]++;
                _shortCpt[1]++;
            }
            else
            {
                _cptBrut[(int)ComStatCPT.Correct]++;
                _shortCpt[0]++;
            }
            Reset(Flag.cs_TIMEOUT);
            Reset(Flag.cs_SYSTEM);
            // Any exchange that got this far restarts the timeout countdown.
            Timeout_Cpt = __TIMEOUT_CPTMAX__;
            Set(Flag.cs_UNEXPECTED, f_TrameEWU);
            Set(Flag.cs_REPONSE, NbRecepChar != 0);
            // Recep refers to the same array, not to a copy.
            Recep = Reception_BRUT;

            // SM4F envoi d'un ACK afin de continuer sa quittance
            if (Current_driver == DriverOrProtocol.SM4F)
            {
                if (Is(Flag.cs_REPONSE))
                {
                    // SM4F receives an ACK byte (0x06) after each reply.
                    my_SerialPort.Write("\x6");
                }
            }


            ExtractReponseIfNeeded();
            return (int)_Status;
        }

        private int CheckSum(string _theData)
        {
            int tempLngChk = 0;
            // The checksum is the sum of the char codes modulo 256: "AB" gives 65+66 = 131,
            // written as "83".
            for (int i = 0; i < _theData.Length; i++) tempLngChk += _theData[i];
            return tempLngChk &= _IMAX_MAC23_;
        }

        private string Formattage(string _AppCmde)
        {
            string _coderesult = string.Empty;
            int _Lng = _AppCmde.Length;
            // STX protocols wrap the command as STX, a three-digit decimal length, the command,
            // two hex checksum digits and ETX, so "AB" becomes STX "002AB83" ETX. MIMU and MIBL
            // append a CR, and drivers without a case get an empty frame.
            switch (Current_driver)
            {
                case DriverOrProtocol.XON:
                case DriverOrProtocol.MIP:
                case DriverOrProtocol.DMAC:
                case DriverOrProtocol.BMAC:
                case DriverOrProtocol.MICROMAC17:
                case DriverOrProtocol.MAC23:
                case DriverOrProtocol.MAC34:
                case DriverOrProtocol.SERIMER:
                case DriverOrProtocol.MACEXPERT:
                case DriverOrProtocol.BOOT:
                case DriverOrProtocol.SM4F:
                    _coderesult = (char)__STX__ + _Lng.ToString("D3") +  _AppCmde + CheckSum(_AppCmde).ToString("X2") + (char)__ETX__;
                    break;
                case DriverOrProtocol.MIMU:
                  case DriverOrProtocol.MIBL:
                    _coderesult = _AppCmde + "\x0D";
                    break;
                case DriverOrProtocol.DPM8600:
                    // A DPM8600 command without '=' gets "=0": "r10" is sent as ":r10=0," followed
                    // by CR LF.
                    if (_AppCmde.IndexOf('=') != -1)
                    { _coderesult = ":" + _AppCmde + ",\r\n"; }
                    else
                    { _coderesult = ":" + _AppCmde + "=0,\r\n"; }
                    break;
            }
            return _coderesult;
        }

        private void ExtractReponseIfNeeded()
        {
            // No extraction happens after a system error, a timeout or an unexpected reply;
            // RepBrute keeps what Send put there.
            if (Is(Flag.cs_SYSTEM)) { return;}// En cas de erreur système pas de reponse
            if (Is(Flag.cs_TIMEOUT)) { return;}// En cas de time out pas de reponse

            if (Is(Flag.cs_UNEXPECTED)) { return; }

            if (Is(Flag.cs_REPONSE)) // Avec ou sans Xoff ?
            {
                if (f_Need_Check_LG_CHK)
                {
                    // The three ASCII digits after STX give the payload length. 5328 is the '0'
                    // offset (0x30) times 111, so "012" gives 4800+490+50-5328 = 12.
                    int LngTrame = Recep[1] * 100 + Recep[2] * 10 + Recep[3] - 5328;
                    if (LngTrame == 0) Set(Flag.cs_ERRLNG);
                    // Length rules by RefDriver: 9246 needs exactly 15, 9138 and 9142 exactly 11,
                    // and the others at most 230; zero always fails.
                    if (RefDriver == 9246)
                    {
                        if (LngTrame != 15) Set(Flag.cs_ERRLNG);
                    }
                    else
                    {
                        if(RefDriver == 9138 | RefDriver == 9142)
                        {
                            if (LngTrame != 11) Set(Flag.cs_ERRLNG);
                        }
                        else
                        {
                            if (LngTrame > __LG_TRAMEXONXOFF__) Set(Flag.cs_ERRLNG);
                        }
                    }
                    if (Is(Flag.cs_ERRLNG))
                    {
                        _cptBrut[(int)ComStatCPT.BadLng] += 1;
                        return;
                    }

                    int LngChk = 0;

                    // The payload starts at index 4, after STX and the length digits; its char
                    // codes are summed modulo 256, as in CheckSum.
                    for (int i = 0; i < LngTrame; i++) LngChk += Recep[i + 4];
                    LngChk &= _IMAX_MAC23_;

                    // The two chars after the payload are read as uppercase hex: "83" gives 8*16+3
                    // = 131, which must equal the computed sum.
                    int LngCar = Recep[LngTrame + 4];
                    int LngChar = Recep[LngTrame + 5];
                    LngCar = (LngCar <= 0x39) ? LngCar - 0x30 : LngCar - 0x41 + 10;
                    LngChar = (LngChar <= 0x39) ? LngChar - 0x30 : LngChar - 0x41 + 10;
                    int LngCRC = LngCar * 16 + LngChar;

                    if (LngChk != LngCRC)
                    {
                        Set(Flag.cs_ERRCHK);
                        _cptBrut[(int)ComStatCPT.BadChk]++;
                        return;
                    }
                }
                else /////////////////////// avec MIBL MIMU PAS DE CHK MAIS QUE LNG
                {

                    // Without a checksum, only the reply length is checked: 10 chars for RefDriver
                    // 9245 and 8 for 9244.
                    if (RefDriver == 9245)
                    {
                        if (NbRecepChar != 10)
                        {
                            Set(Flag.cs_ERRLNG);
                            _cptBrut[(int)ComStatCPT.BadLng] += 1;
                            return;
                        }
                    }
                    if (RefDriver == 9244)
                    {
                        if (NbRecepChar != 8)
                        {
                            Set(Flag.cs_ERRLNG);
                            _cptBrut[(int)ComStatCPT.BadLng] += 1;
                            return;
                        }
                    }

                }
            }

            if (Is(Flag.cs_REPONSE))
            {
                // The reply text is cut per RefDriver. STX frames hold STX, three length digits,
                // the payload, two checksum chars and ETX, so the payload starts at 4 with length
                // NbRecepChar-7, or a fixed 15 for 9246. The line protocols keep the whole reply.
                if(RefDriver == 9246)
                {
                    RepBrute = new string (Recep, 4, 15);
                }
                if (RefDriver == 9245)
                {
                    RepBrute = new string(Recep, 0, NbRecepChar);
                }
                if (RefDriver == 9244)
                {
                    RepBrute = new string(Recep, 0, NbRecepChar);
                }
                if (RefDriver == 9062)
                {
                    RepBrute = new string(Recep, 4, NbRecepChar - 7);
                }
                if (RefDriver == 9074)
                {
                    RepBrute = new string(Recep, 4, NbRecepChar - 7);
                }
                if (RefDriver == 9243)
                {
                    RepBrute = new string(Recep, 4, NbRecepChar - 7);
                }
                if (RefDriver == 9146)
                {
                    // The SERIMER analyser does not store ETX, so only six chars surround the
                    // payload.
                    RepBrute = new string(Recep, 4, NbRecepChar - 6);
                }
                if (RefDriver == 9138 | RefDriver == 9142)
                {
                    RepBrute = new string(Recep, 4, NbRecepChar - 7);
                    // A MAC reply has 11 chars, as checked above. The first two go to
                    // MacConvert_BuildReponse as the address and the eight from index 3 as the
                    // parameter; a true return replaces the text with the decoded answer.
                    if (f_SendByMacConverter)
                    {
                        f_SendByMacConverter = false;
                        if (MacConvert_BuildReponse(RepBrute.Substring(0, 2), RepBrute.Substring(3, 8))) { RepBrute = MacCnv__FinalReponse; }
                    }
                }
                if (RefDriver == 8600)
                {
                    RepBrute = new string(Recep, 0, NbRecepChar);
                }
                if (RefDriver == 3842)
                {
                    RepBrute = new string(Recep, 4, NbRecepChar - 7);
                }

                return;
            }
            // Seven spaces stand for an exchange that ended without any reply.
            RepBrute = "       ";
        }

        /// <summary>
        /// Writer thread of the current send, replaced on each Send_Internal.
        /// </summary>
        private System.Threading.Thread SendThread = null;

        /// <summary>
        /// TimeOut accepts 10 to 30000 ms. Drivers use 500 by default, 900 for MAC23, MAC34 and
        /// MACEXPERT, 5000 for BMAC and MICROMAC17, and 1000 for BOOT.
        /// </summary>
        const int __TIMEOUT_MIN__ = 10;
        const int __TIMEOUT_MAX__ = 30000;
        const int __TIMEOUT_DEFAUT__ = 500;
        const int __TIMEOUT_CPTMAX__ = 15; // 14 et +1 plus loin = 15
        const int __TIMEOUT_MAC23__ = 900;

        /// <summary>
        /// Runs on the thread that Send_Internal starts: it writes the framed command and then
        /// waits for the signal from Lecture. Failures come back through flags and counters that
        /// Send_Internal reads after the Join.
        /// </summary>
        private void Emission_Thread( object _data )
        {
            try
            {
                my_SerialPort.Write( (String)_data );
            }
            catch
            {
                f_SystemError = true;
            }

            // A failed write skips the wait, so Send_Internal reports a system error at once.
            if (f_SystemError) { _cptBrut[(int)ComStatCPT.e_fd]++; }
            else
            {
                // A zero-time wait consumes any signal left by an earlier late reply, so that
                // signal cannot satisfy this send's wait; each such case counts in the dbg slot.
                if (ewh_SynchroThread.WaitOne(0)) { _cptBrut[(int)ComStatCPT.dbg]++; }; // DBG
                // The wait handle is auto-reset, so one Set from Reception releases exactly this
                // wait. Mono never raises DataReceived: there the wait reads the port itself.
                if (!(IsMono ? Reception_Attente() : ewh_SynchroThread.WaitOne(_Timeout)))
                {
                    f_TimeOutError = true;
                    _cptBrut[(int)ComStatCPT.TimeOut]++;
                }
            }
        }
        /// <summary>
        /// Analyser states, held in Etat_Reception.
        /// </summary>
        const int __WAITACK_ = 17;
        const int __WAITXOFF_ = 34;
        const int __WAITXON_ = 51;
        const int __WAITREP_ = 68;
        const int __WAITEND_ = 85;
        const int __WAITSTX_ = 102;
        /// <summary>
        /// Detects the Mono runtime once, by the presence of its Mono.Runtime type.
        /// </summary>
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Mono: until the timeout, hands the bytes waiting on the port to the reading and analysis
        /// that Reception runs; true once a complete reply is analysed.
        /// </summary>
        private bool Reception_Attente()
        {
            // Polls until the deadline. Each pass reads the waiting bytes through Lecture, which
            // signals the handle when a reply completes, then waits 1 ms for that signal.
            DateTime fin = DateTime.Now.AddMilliseconds(_Timeout);
            do
            {
                if (my_SerialPort.BytesToRead > 0) Lecture(my_SerialPort);
                if (ewh_SynchroThread.WaitOne(1)) return true;
            } while (DateTime.Now < fin);
            return false;
        }

        private void Reception( object sender, SerialDataReceivedEventArgs e )
        {
            // Only character arrivals are read; end-of-file events are ignored.
            if ( e.EventType == SerialData.Chars ) Lecture((SerialPort)sender);
        }

        /// <summary>
        /// Reads into the free part of BUFCOM and runs the current analyser on the new bytes. When
        /// the analyser reports a complete reply, the buffer is rewound and the waiting thread
        /// released; after a read error nothing is added, but the analyser still runs.
        /// </summary>
        private void Lecture(SerialPort lePort)
        {
            {
                bytesRead = 0;

                try
                {
                    bytesRead = lePort.Read(BUFCOM, Idx_BufCom, Cpt_BufCom);
                }
                catch { _cptBrut[(int)ComStatCPT.r_fd]++; }
                Idx_BufCom += bytesRead;
                Cpt_BufCom -= bytesRead;
                DelegateSur_Analyse();
                if (f_RecepIsDone)
                {
                    Idx_BufCom = 0;
                    Cpt_BufCom = _MAXCOUNT_;
                    ewh_SynchroThread.Set();
                }
            }
        }

        /// <summary>
        /// Default display callback, which does nothing.
        /// </summary>
        void PlaceHolder_AsciiViewDisplay(byte[] data_, int nbElt_)
        {
        }

        void ErrorOutput(string _texte)
        {
        }

        /// <summary>
        /// Collects bytes until an LF ends the line, and a '!' anywhere marks the reply as an
        /// error. If the received bytes run out before the LF, it stops and resumes from
        /// Idx_Analyse at the next read. NbRecepChar counts the chars before the LF.
        /// </summary>
        private void Analyse_DPM8600()
        {
            bool findingNOK, findingOKsmall;
            byte _u;
            bool fin = false;

            f_RecepIsDone = false;
            while (!fin)
            {
                _u = BUFCOM[Idx_Analyse++];
                findingOKsmall = (Idx_Analyse == Idx_BufCom);
                findingNOK = (_u == __LF__);

                if ( !findingNOK )
                {
                    if (_u == __MISTAKE__)
                    {
                        f_TrameEWU = true;
                    }
                    Reception_BRUT[idx_ReceptionBRUT++] = (char)_u;
                    if (findingOKsmall)
                    {
                        fin = true;
                    }
                }
                if ( findingNOK )
                {
                    fin = true;
                    f_RecepIsDone = true;
                    Reception_BRUT[idx_ReceptionBRUT] = '\0';
                    NbRecepChar = idx_ReceptionBRUT;
                    idx_ReceptionBRUT = 0;
                }
            }
        }

        /// <summary>
        /// Collects bytes until the '&gt;' prompt, with '!' marking an error. An error reply
        /// reports length 0; otherwise the length is the stored count, at most 15 because of the
        /// cap below.
        /// </summary>
        private void Analyse_MIBL0505()
        {
            bool findingNOK, findingOKsmall;
            byte _u;
            bool fin = false;

            f_RecepIsDone = false;
            while (!fin)
            {
                _u = BUFCOM[Idx_Analyse++];
                findingOKsmall = (Idx_Analyse == Idx_BufCom);
                findingNOK = (_u == __PROMPT__);
                if ( !findingNOK )
                {
                    if (_u == __MISTAKE__)
                    {
                        f_TrameEWU = true;
                    }
                    Reception_BRUT[idx_ReceptionBRUT++] = (char)_u;
                    // MIBL0505 & DPM8600 ATTENTION LONGUEUR determinée avec Cr/Lf/EOM4|3 HX
                    // ON REMPLACE LE Cr par EOM4
                    if (idx_ReceptionBRUT == __LG_TRAMEMIBL__)
                    {
                        // Holds the count at 15, so the sixteenth char and every later one share
                        // the last position.
                        idx_ReceptionBRUT--;
                    }
                    ////////////////////////////////////////////////////////////////////
                    if (findingOKsmall)
                    {
                        fin = true;
                    }
                }
                if ( findingNOK )
                {
                    fin = true;
                    f_RecepIsDone = true;
                    Reception_BRUT[idx_ReceptionBRUT] = '\0';

                    if (f_TrameEWU) { NbRecepChar =0; }
                    else { NbRecepChar = idx_ReceptionBRUT;}
                    idx_ReceptionBRUT = 0;
                }
            }
        }
        /// <summary>
        /// Copies nothing as bytes arrive. At the '&gt;' prompt it takes the eight bytes just
        /// before it, so "...12345678&gt;" gives "12345678"; a space just before the prompt gives
        /// an empty reply. A '!' seen earlier marks an error.
        /// </summary>
        private void Analyse_MIMU()
        {
            bool findingNOK = false;
            bool findingOKsmall = false;
            bool fin = false;
            byte _u = 0;

            f_RecepIsDone = false;
            while (!fin)
            {
                _u = BUFCOM[Idx_Analyse++];
                findingOKsmall = (Idx_Analyse == Idx_BufCom);
                findingNOK = (_u == __PROMPT__);
                if ( !findingNOK )
                {
                    if (_u == __MISTAKE__)
                    {
                        f_TrameEWU = true;
                    }

                    if (findingOKsmall)
                    {
                        fin = true;
                    }
                }
                if ( findingNOK )
                {
                    fin = true;
                    f_RecepIsDone = true;

                    if (BUFCOM[Idx_Analyse - 2] == __SPACE__)
                    {
                        Reception_BRUT[0] = '\0';
                        NbRecepChar = 0;

                    }
                    else
                    {
                        // The loop also copies the prompt itself into position 8, which the NUL
                        // then overwrites.
                        for (int i = 0; i <= 8; i++) Reception_BRUT[i] = (char)BUFCOM[Idx_Analyse - 9 + i]; // index de 8 a 0
                        Reception_BRUT[8] = '\0';
                        NbRecepChar = 8;
                    }

                    Idx_Analyse = 0; // R A Z
                }
            }

            // Every call shows the buffer to the display callback, with the size of the latest
            // read.
            DelegateSur_AsciiViewDisplay(BUFCOM, bytesRead);

        }

        /// <summary>
        /// The first byte must be an ACK. A plain command ends there, while a 'Q' command then
        /// expects STX and collects until ETX. Any other first byte ends the reply as an error,
        /// with detail 0x01 for NACK and 0x0800 otherwise.
        /// </summary>
        private void Analyse_ACK_SERIMER()
        {
            bool findingETX = false;
            bool findingOKsmall = false;
            bool fin = false;
            byte _u = 0;

            f_RecepIsDone = false;
            while (!fin)
            {
                _u = BUFCOM[Idx_Analyse++];
                findingETX = (_u == __ETX__);
                findingOKsmall = (Idx_Analyse == Idx_BufCom);

                switch (Etat_Reception)
                {

                case __WAITACK_: // STATE 17 /////////////////////////
                    if (_u == __ACK__)
                    {
                        f_TrameEWU = false;
                        _DetailCr = 0;
                        // SERIMER traite erreur comme ETX -> FIN DE SESSION 06/2017
                        if (f_Serimer__CmdeQ)
                            Etat_Reception = __WAITSTX_;
                        else
                            findingETX = true;
                    }
                    else
                    {
                        f_TrameEWU = true;
                        findingETX = true;
                        _DetailCr = 0x01;
                        if (!(_u == __NACK__)) _DetailCr = 0x0800;
                    }
                    break;

                // A byte that is neither STX nor ETX sets detail 0x4000 and waits for ETX, each
                // further byte being flagged as an error.
                case __WAITSTX_: // STATE 102 /////////////////////////
                    if (_u == __STX__)
                    {
                        // A second STX restarts the collection from the beginning.
                        if (idx_ReceptionBRUT != 0) { idx_ReceptionBRUT = 0; } // detection 2odo STX 09/2010
                        Reception_BRUT[idx_ReceptionBRUT++] = (char)__STX__;
                        Etat_Reception = __WAITREP_;
                    }
                    else
                        if (!findingETX)
                    {
                        f_TrameEWU = true;
                        _DetailCr |= 0x4000;
                        Etat_Reception = __WAITEND_;
                    }
                    break;

                case __WAITREP_:  /////////////////////////
                    if (!findingETX)
                    {
                        Reception_BRUT[idx_ReceptionBRUT++] = (char)_u;
                    }
                    break;

                case __WAITEND_: /////////////////////////
                    f_TrameEWU = true;
                    break;
                }

                // ETX ends the reply in every state: the state and the analysis index go back to
                // the start, and ETX itself is not stored.
                if (findingETX)
                {
                    fin = true;
                    Etat_Reception = __WAITACK_;
                    Idx_Analyse = 0;
                    f_RecepIsDone = true;
                    Reception_BRUT[idx_ReceptionBRUT] = '\0';
                    NbRecepChar = idx_ReceptionBRUT;
                    idx_ReceptionBRUT = 0;
                }
                else {if (findingOKsmall) { fin = true; } }
            }
        }
        /// <summary>
        /// Detail bits that the XON analysers OR into _DetailCr.
        /// </summary>
        const int __dcr_NACK__ = 0x001;
        const int __dcr_XONERREUR__ = 0x0010;
        const int __dcr_XOFFERREUR__ = 0x0020;
        const int __dcr_NULL__ = 0x100;
        const int __dcr_OVERFLOW__ = 0x200;
        const int __dcr_XON_as_ack__ = 0x0400;
        const int __dcr_Bad_ack__ = 0x0800;
        const int __dcr_XON_as_Xoff__ = 0x1000;
        const int __dcr_Bad_Xoff__ = 0x2000;
        const int __dcr_Bad_Xon__ = 0x4000;

        /// <summary>
        /// Single-bit masks: _b07_ recognises a status byte in place of XOFF, and _b06_ is the GIQL
        /// sub-index.
        /// </summary>
        const int _b00_ = 0x0001, _b01_ = 0x0002, _b02_ = 0x0004, _b03_ = 0x0008;
        const int _b04_ = 0x0010, _b05_ = 0x0020, _b06_ = 0x0040, _b07_ = 0x0080;
        const int _b08_ = 0x0100, _b09_ = 0x0200, _b10_ = 0x0400, _b11_ = 0x0800;
        const int _b12_ = 0x1000, _b13_ = 0x2000, _b14_ = 0x4000, _b15_ = 0x8000;

        /// <summary>
        /// Expects ACK or NACK, then XOFF (or an XOFF error or a status byte in its place), then
        /// STX, which starts the reply collected until XON. XON ends the exchange in any state. A
        /// wrong first byte moves to __WAITEND_, which ignores bytes until XON.
        /// </summary>
        private void Analyse_XOFFETENDU()
        {
            bool findingNOK, findingOKsmall;
            byte _u;
            bool fin = false;

            f_RecepIsDone = false;
            while (!fin)
            {
                _u = BUFCOM[Idx_Analyse++];
                // A zero byte is treated as '!' and noted as __dcr_NULL__.
                if (_u == 0)
                {
                    _u = __MISTAKE__;
                    _DetailCr |= __dcr_NULL__;
                }
                findingOKsmall = (Idx_Analyse == Idx_BufCom);
                findingNOK = (_u == __XON__);
                switch (Etat_Reception)
                {
                case __WAITACK_: // STATE 17 /////////////////////////
                    XoffState = 0;
                    if (idx_ReceptionBRUT != 0) idx_ReceptionBRUT = 0; // detection 2 DPH STX 09/2010
                    if (_u == __ACK__)
                    {
                        f_TrameEWU = false;
                        Etat_Reception = __WAITXOFF_;
                        _DetailCr = 0;
                    }
                    else
                    if (_u == __NACK__)
                    {
                        f_TrameEWU = true;
                        Etat_Reception = __WAITXOFF_;
                        _DetailCr = 0x01;
                    }
                    else
                    if (findingNOK)
                    {
                        f_TrameEWU = true;
                        Etat_Reception = __WAITXOFF_;
                        _DetailCr = 0x0400;
                    }
                    else
                    {
                        _DetailCr = 0x0800;
                        f_TrameEWU = true;
                        Etat_Reception = __WAITEND_;
                    }
                    break;

                case __WAITXOFF_: // STATE 34 /////////////////////////
                    if (_u == __XOFF__)
                    {
                        XoffState = 0;
                        Etat_Reception = __WAITXON_;
                    }
                    else
                    if (_u == __XOFFERR__)
                    {
                        f_TrameEWU = true;
                        _DetailCr |= __dcr_XOFFERREUR__;
                        Etat_Reception = __WAITXON_;
                    }
                    else
                    if (findingNOK)
                    {
                        f_TrameEWU = true;
                        _DetailCr |= __dcr_XON_as_Xoff__;
                        Etat_Reception = __WAITXON_;
                    }
                    else
                    if ((_u & _b07_) == _b07_)
                    {
                        // A byte with bit 7 set is taken as a status byte instead of XOFF and ends
                        // up in X_Etat.
                        XoffState = _u;
                        Etat_Reception = __WAITXON_;
                    }
                    else
                    {
                        f_TrameEWU = true;
                        _DetailCr |= __dcr_Bad_Xoff__;
                        Etat_Reception = __WAITXON_;
                    }
                    break;

                case __WAITXON_: // STATE 51 /////////////////////////
                    if (_u == __STX__)
                    {
                        idx_ReceptionBRUT = 0;
                        Reception_BRUT[idx_ReceptionBRUT++] = (char)__STX__;
                        Etat_Reception = __WAITREP_;
                    }
                    else if (!findingNOK)
                    {
                        f_TrameEWU = true;
                        _DetailCr |= __dcr_Bad_Xon__;
                    }
                    break;

                case __WAITREP_:  /////////////////////////
                    if (!findingNOK)
                    {
                        Reception_BRUT[idx_ReceptionBRUT++] = (char)_u;
                        // At 230 chars the index stays at 229 and __dcr_OVERFLOW__ is noted; each
                        // later char overwrites that position.
                        if (idx_ReceptionBRUT == __LG_TRAMEXONXOFF__)
                        {
                            idx_ReceptionBRUT--;
                            _DetailCr |= __dcr_OVERFLOW__;
                        }
                    }
                    break;

                case __WAITEND_: /////////////////////////
                    break;
                }

                // XON completes the reply. The analysis state and index are reset here, and
                // NbRecepChar counts the chars stored from STX on.
                if (findingNOK)
                {
                    fin = true;
                    Etat_Reception = __WAITACK_;
                    Idx_Analyse = 0;
                    f_RecepIsDone = true;
                    _X_Etat = XoffState;
                    Reception_BRUT[idx_ReceptionBRUT] = '\0';
                    NbRecepChar = idx_ReceptionBRUT;
                    idx_ReceptionBRUT = 0;
                }
                else { if (findingOKsmall) { fin = true; } }
            }
        }

        /// <summary>
        /// Follows the same sequence as Analyse_XOFFETENDU, without zero-byte, XOFF-error or
        /// status-byte handling, and bytes in __WAITEND_ are not flagged. At XON it resets neither
        /// Etat_Reception nor Idx_Analyse; Send_Internal resets both before the next send.
        /// </summary>
        private void Analyse_XOFFXON()
        {
            bool findingNOK, findingOKsmall;
            byte _u;
            bool fin = false;

            f_RecepIsDone = false;
            while (!fin)
            {
                _u = BUFCOM[Idx_Analyse++];
                findingNOK = (_u == __XON__);
                findingOKsmall = (Idx_Analyse == Idx_BufCom);
                switch (Etat_Reception)
                {

                case __WAITACK_: // STATE 17 /////////////////////////
                    if (_u == __ACK__)
                    {
                        f_TrameEWU = false;
                        Etat_Reception = __WAITXOFF_;
                        _DetailCr = 0;
                    }
                    else if (_u == __NACK__)
                    {
                        f_TrameEWU = true;
                        Etat_Reception = __WAITXOFF_;
                        _DetailCr = 0x01;
                    }
                    else if (findingNOK)
                    {
                        f_TrameEWU = true;
                        Etat_Reception = __WAITXOFF_;
                        _DetailCr = 0x0400;
                    }
                    else
                    {
                        _DetailCr = 0x0800;
                        f_TrameEWU = true;
                        Etat_Reception = __WAITEND_;
                    }
                    break;

                case __WAITXOFF_: // STATE 34 /////////////////////////
                    if (_u == __XOFF__)
                    {
                        Etat_Reception = __WAITXON_;
                    }
                    else if (findingNOK)
                    {
                        f_TrameEWU = true;
                        _DetailCr |= __dcr_XON_as_Xoff__;
                        Etat_Reception = __WAITXON_;
                    }
                    else
                    {
                        f_TrameEWU = true;
                        _DetailCr |= __dcr_Bad_Xoff__;
                        Etat_Reception = __WAITXON_;
                    }
                    break;

                case __WAITXON_: // STATE 51 /////////////////////////
                    if (_u == __STX__)
                    {
                        idx_ReceptionBRUT = 0;
                        Reception_BRUT[idx_ReceptionBRUT++] = (char)__STX__;
                        Etat_Reception = __WAITREP_;
                    }
                    else if (!findingNOK)
                    {
                        f_TrameEWU = true;
                        _DetailCr |= __dcr_Bad_Xon__;
                    }
                    break;

                case __WAITREP_:  /////////////////////////
                    if (!findingNOK)
                    {
                        Reception_BRUT[idx_ReceptionBRUT++] = (char)_u;
                        if (idx_ReceptionBRUT == __LG_TRAMEXONXOFF__) idx_ReceptionBRUT--;
                    }
                    break;

                case __WAITEND_: /////////////////////////
                    break;
                }

                if (findingNOK)
                {
                    fin = true;
                    f_RecepIsDone = true;
                    _X_Etat = XoffState;
                    Reception_BRUT[idx_ReceptionBRUT] = '\0';
                    NbRecepChar = idx_ReceptionBRUT;
                    idx_ReceptionBRUT = 0;
                }
                else { if (findingOKsmall) { fin = true; } }
            }
        }

        /// <summary>
        /// Like Analyse_XOFFXON, but the reply may also end with the error terminator, which marks
        /// it as an error (__dcr_XONERREUR__). Zero bytes count as '!', overflow is noted, and each
        /// byte in __WAITEND_ keeps the error flag set.
        /// </summary>
        private void Analyse_XON_XONERREUR()
        {
            bool findingNOK, findingOKsmall;
            byte _u;
            bool fin = false;

            f_RecepIsDone = false;
            while (!fin)
            {
                _u = BUFCOM[Idx_Analyse++];
                if (_u == 0)
                {
                    _u = __MISTAKE__;
                    _DetailCr |= __dcr_NULL__;
                }
                findingNOK = (_u == __XON__) | (_u == __XONERREUR__);
                findingOKsmall = (Idx_Analyse == Idx_BufCom);
                switch (Etat_Reception)
                {

                case __WAITACK_: // STATE 17 /////////////////////////
                    // Each byte seen while waiting for the ACK restarts the reply buffer.
                    idx_ReceptionBRUT = 0; // detection 2 DPH STX 09/2010
                    if (_u == __ACK__)
                    {
                        f_TrameEWU = false;
                        Etat_Reception = __WAITXOFF_;
                        _DetailCr = 0;
                    }
                    else if (_u == __NACK__)
                    {
                        f_TrameEWU = true;
                        Etat_Reception = __WAITXOFF_;
                        _DetailCr = 0x01;
                    }
                    else if (findingNOK)
                    {
                        f_TrameEWU = true;
                        Etat_Reception = __WAITXOFF_;
                        _DetailCr = 0x0400;
                    }
                    else
                    {
                        _DetailCr = 0x0800;
                        f_TrameEWU = true;
                        Etat_Reception = __WAITEND_;
                    }
                    break;

                case __WAITXOFF_: // STATE 34 /////////////////////////
                    if (_u == __XOFF__)
                    {
                        Etat_Reception = __WAITXON_;
                    }
                    else if (findingNOK)
                    {
                        f_TrameEWU = true;
                        _DetailCr |= __dcr_XON_as_Xoff__;
                        Etat_Reception = __WAITXON_;
                    }
                    else
                    {
                        f_TrameEWU = true;
                        _DetailCr |= __dcr_Bad_Xoff__;
                        Etat_Reception = __WAITXON_;
                    }
                    break;

                case __WAITXON_: // STATE 51 /////////////////////////
                    if (_u == __STX__)
                    {
                        idx_ReceptionBRUT = 0;
                        Reception_BRUT[idx_ReceptionBRUT++] = (char)__STX__;
                        Etat_Reception = __WAITREP_;
                    }
                    else if (!findingNOK)
                    {
                        f_TrameEWU = true;
                        _DetailCr |= __dcr_Bad_Xon__;
                    }
                    break;

                case __WAITREP_:  /////////////////////////
                    if (!findingNOK)
                    {
                        Reception_BRUT[idx_ReceptionBRUT++] = (char)_u;
                        if (idx_ReceptionBRUT == __LG_TRAMEXONXOFF__)
                        {
                            idx_ReceptionBRUT--;
                            _DetailCr |= __dcr_OVERFLOW__;
                        }
                    }
                    break;

                case __WAITEND_: /////////////////////////
                    f_TrameEWU = true;
                    break;
                }

                if (findingNOK)
                {
                    if (_u == __XONERREUR__)
                    {
                        f_TrameEWU = true;
                        _DetailCr |= __dcr_XONERREUR__;
                    }
                    fin = true;
                    f_RecepIsDone = true;
                    _X_Etat = XoffState;
                    Reception_BRUT[idx_ReceptionBRUT] = '\0';
                    NbRecepChar = idx_ReceptionBRUT;
                    idx_ReceptionBRUT = 0;
                }
                else { if (findingOKsmall) { fin = true; }}
            }
        }
        /// <summary>
        /// Size of BUFCOM and of the free count that Lecture restores after each reply.
        /// </summary>
        const int _MAXCOUNT_ = 4096;
        /// <summary>
        /// Baud rate of the port as created, before the first driver selection.
        /// </summary>
        const int _BAUDRATE_ = 115200; // 115200 9600 

        private const string MyVersion = "v1.35"; //  SERIMER 06/2020 QSSSSUA QUITTANCE ACK STSSSSSLF ou QUITTANCE NACK
        /// <summary>
        /// Text returned by Identity and by Get_Info("IDENTITY").
        /// </summary>
        private const string NameVersion = "MiCom_2022 " + MyVersion + " ©DaldeTia 07/2025"; // DPM 8600 9600
    }
}
