/*
 * Keeps a ToolStripComboBox listing the serial ports found in the registry, with "none" always at
 * index 0, and keeps it in step with the port the owner holds open. Opening the drop-down
 * refreshes the list and keeps the selection; closing it opens, switches or closes the port
 * according to the new selection. Device-change messages passed to Check_DeviceChange add or
 * remove ports. Every port action, indicator change and debug text goes to the owner through the
 * single __MotherNotify delegate, whose reply ComFunction reads. NbItemPort, PortInUse, TheDialCom
 * and f_Altered carry the state shared by these paths.
 */
using Microsoft.Win32;
using System;
using System.Security.Permissions;
using System.Windows.Forms;

namespace DaldeTia.MiShell_2020
{
  public class MiShell_PortCOM
  {
    #region  Interface Invoque
    /// <summary>
    /// The owner answers dial requests through the returned string. For close, open and is-open
    /// requests, a null or empty reply means yes or success; for the what-is-the-port request, it
    /// returns the port name.
    /// </summary>
    public delegate String __MotherNotify(int NotifyCode_, int complement = 0, string texte_ = "");
    #endregion

    #region Declarations locales
    #region Interface Notification
    const int __NOTIFY_DEBUG__ = 39034;
    const int __WARNING_LISTALTERED__ = 39035;
    const int __SET_INDICATEUR__ = 39036;
    const int __DIAL_FUNCTION__ = 39037;
    const int __DEVICE_ADD__ = 39038;
    const int __DEVICE_REMOVE__ = 39039;
    const int __DEVICE_UNKNOW__ = 39040;

    const int __I_NONE__ = 1;
    const int __I_EXIST__ = 2;
    const int __I_FAILED__ = 3;
    const int __I_ISSET__ = 4;
    const int __I_NEEDCONFIRM__ = 5;

    const int __D_CLOSE__ = 1;
    const int __D_OPEN__ = 2;
    const int __D_WHATISTHEPORT__ = 3;
    const int __D_ISITOPEN__ = 4;
    #endregion

    const String NONE = "none";
    ToolStripComboBox me;
    __MotherNotify MotherNotify;
    /// <summary>
    /// Number of combo entries, "none" included, so 1 means no port is listed. Add and Remove
    /// adjust it, and Open recounts it.
    /// </summary>
    int NbItemPort;
    /// <summary>
    /// PortInUse is the port the combo is meant to show, and TheDialCom the port the owner was last
    /// asked to open; Close compares the selection with TheDialCom.
    /// </summary>
    String PortInUse;
    String TheDialCom;
    /// <summary>
    /// Set when a removal arrives while the list is dropped down. Close does nothing while it is
    /// set, and Open clears it.
    /// </summary>
    bool f_Altered;
    #endregion

    #region Class Public
    /// <summary>
    /// The drop-down handlers are attached before the list is filled, and index 0 is selected, so
    /// the combo starts on "none".
    /// </summary>
    public MiShell_PortCOM(ToolStripComboBox comboBox_, __MotherNotify ntf__)
    {
      me = comboBox_;
      MotherNotify = ntf__;

      me.DropDown += Sb_PortList_DropDown;
      me.DropDownClosed += Sb_PortList_DropDownClosed;

      f_Altered = false;

      NbItemPort = PortList();
      me.SelectedIndex = 0;

      Debug("Fixer les Variable.Set_Value");
      Set_Indicateur(NbItemPort == 1 ? __I_NONE__ : __I_EXIST__);
      PortInUse = (String)me.SelectedItem;
      Debug("[mishellportCOM ==> PortInUse = " + PortInUse);
      // The port that is already open, if any, is read into TheDialCom; Close compares it with the
      // selection. Without an answer it stays "none".
      TheDialCom = NONE;
      ComFunction(__D_WHATISTHEPORT__, ref TheDialCom);
    }

    /// <summary>
    /// Uses the full registry list and uppercases each name. The returned count includes the "none"
    /// entry.
    /// </summary>
    private int PortList()
    {
      me.BeginUpdate();
      me.Items.Clear();
      me.Items.Add(NONE);
      foreach (String name in GetPortComList(true)) me.Items.Add(name.ToUpper());
      me.EndUpdate();
      return me.Items.Count;
    }
    private void Add(String portname_)
    {
      MotherNotify(__DEVICE_ADD__, 0, portname_);
      // Only the change from no port to one port updates the indicator; the list itself is
      // refilled on the next drop-down, and the count follows every arrival as Remove does.
      if (NbItemPort == 1)
      {
        Set_Indicateur(__I_EXIST__);
      }
      NbItemPort++;
    }
    /// <summary>
    /// NbItemPort is decremented only on the path where the list is not dropped down; on the other
    /// path the next Open recounts it.
    /// </summary>
    private void Remove(String portname_)
    {
      MotherNotify(__DEVICE_REMOVE__, 0, portname_);

      f_Altered = false;
      string scom = string.Empty;

      // The open list may still show the removed port, so it is marked altered and closed, and the
      // owner is warned.
      if (me.DroppedDown == true)
      {
        f_Altered = true;
        MotherNotify(__WARNING_LISTALTERED__, 0, "");

        me.DroppedDown = false;
        return;
      }
      else
      {
        Debug("Remove " + portname_);
        if (PortInUse.Equals(NONE))
        {
          // A count of 2 means "none" plus the single port that is now leaving, so the indicator
          // returns to no port.
          if (NbItemPort == 2)
          {
            Set_Indicateur(__I_NONE__);
          }
        }
        else
        {
          // The names are compared as they stand, case included. Only the loss of the port in use
          // closes the owner's port and shows the failure.
          if (PortInUse.Equals(portname_))
          {
            Set_Indicateur(__I_FAILED__);
            ComFunction(__D_CLOSE__);
            TheDialCom = NONE;
          }
        }
        NbItemPort--;
        return;
      }
    }
    /// <summary>
    /// The selection is remembered by its text, because refilling the list clears the items and
    /// their indexes.
    /// </summary>
    private void Open()
    {
      String theportname;

      f_Altered = false;

      theportname = me.SelectedItem.ToString();
      NbItemPort = PortList();

      int id;
      id = me.FindStringExact(theportname);
      if (id != -1)
      {
        me.SelectedIndex = id;
      }
      else
      {
        me.SelectedIndex = 0;
        Set_Indicateur(__I_NEEDCONFIRM__);
      }
      PortInUse = (String)me.SelectedItem;
    }
    /// <summary>
    /// Decides what to do on closing the drop-down from three checks: whether the selection is
    /// "none", whether it is the port already dialled, and whether the owner reports a port open.
    /// </summary>
    private void Close()
    {
      if (f_Altered == true)
      {
        Debug("[close on altered list]"); return;
      }

      String scom;
      if (me.SelectedItem != null)
      {
        scom = me.SelectedItem.ToString();
      }
      else
      {
        scom = NONE;
      }

      Boolean IsNone = (scom.Equals(NONE));
      Boolean IsTheDialCom = (TheDialCom.Equals(scom));
      // True when the list holds only "none", so the indicator shows no port at all instead of
      // ports available.
      Boolean OnlyTwo = (me.Items.Count == 1);

      if (ComFunction(__D_ISITOPEN__))
      {
        // The selection is the port already open, so nothing is reopened and only the state is
        // confirmed.
        if (IsTheDialCom)
        {
          Set_Indicateur(__I_ISSET__);
          PortInUse = TheDialCom;
        }
        else
        {
          if (IsNone)
          {
            ComFunction(__D_CLOSE__);
            Set_Indicateur(OnlyTwo ? __I_NONE__ : __I_EXIST__);
            PortInUse = NONE;
            TheDialCom = NONE;
          }
          else
          {
            // Switching to another port: the open port is closed first, then the new one is opened
            // and asked whether it opened.
            Set_Indicateur(__I_NEEDCONFIRM__);
            ComFunction(__D_CLOSE__);
            ComFunction(__D_OPEN__, ref scom);
            PortInUse = scom;
            TheDialCom = PortInUse;
            Set_Indicateur(ComFunction(__D_ISITOPEN__) ? __I_ISSET__ : __I_EXIST__);
            if (!ComFunction(__D_ISITOPEN__))
            {
              MessageBox.Show("ce port n'est pas compatible avec l'opération envisagée");
              PortInUse = NONE;
              TheDialCom = PortInUse;
            }
          }
        }
      }
      else
      {
        if (IsNone)
        {
          Set_Indicateur(OnlyTwo ? __I_NONE__ : __I_EXIST__);
          PortInUse = NONE;
          TheDialCom = PortInUse;
        }
        else
        {
          ComFunction(__D_OPEN__, ref scom);
          PortInUse = scom;
          TheDialCom = PortInUse;
          Set_Indicateur(ComFunction(__D_ISITOPEN__) ? __I_ISSET__ : __I_EXIST__);

          // If the port did not open, the user is told, and both port fields go back to "none" so
          // the next Close starts from a closed state.
          if (!ComFunction(__D_ISITOPEN__))
          {
            MessageBox.Show("ce port n'est pas compatible avec l'opération envisagée");
            PortInUse = NONE;
            TheDialCom = PortInUse;
          }
        }
      }
    }
    /// <summary>
    /// Brings the combo in line with a port opened or set elsewhere. A name missing from the list
    /// is added in uppercase and selected, and the failure indicator is shown when the registry no
    /// longer lists that port.
    /// </summary>
    public void AfterComSetting(bool MiCom__IsOpen_, string MiCom__PortName_)
    {
      Set_Indicateur(MiCom__IsOpen_ ? __I_ISSET__ : __I_EXIST__);
      if (MiCom__IsOpen_) PortInUse = MiCom__PortName_;
      if (MiCom__PortName_.Equals(NONE))
      {
        me.SelectedIndex = 0;
        return;
      }
      int id;
      id = me.FindStringExact(MiCom__PortName_.ToUpper());
      if (id != -1)
      {
        me.SelectedItem = id;
      }
      else
      {
        id = me.Items.Add(MiCom__PortName_.ToUpper());
      }
      me.SelectedIndex = id;
      me.SelectedText = MiCom__PortName_;

      if (!IsPortInListe(MiCom__PortName_))
      {
        Set_Indicateur(__I_FAILED__);
      }
    }


    /// <summary>
    /// Returns the data of the values under SERIALCOMM, which are the port names. With _fulllist
    /// false, only values whose name contains "VCP" or "Serial" are kept; a name containing both is
    /// counted and stored twice, and both loops agree on that.
    /// </summary>
    private String[] GetPortComList(bool _fulllist = false)
    {
      RegistryKey HKLM = null;
      RegistryKey serialcomm = null;
      string[] stringser = null;

      var perm = new RegistryPermission(RegistryPermissionAccess.Read, @"HKEY_LOCAL_MACHINE\HARDWARE\DEVICEMAP\SERIALCOMM");

      // The read permission is asserted for the registry access below only, and the finally block
      // reverts it even if reading fails.
      perm.Assert();

      try
      {
        HKLM = Registry.LocalMachine;
        serialcomm = HKLM.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM", false);

        if (serialcomm != null)
        {
          var names = serialcomm.GetValueNames();

          int nb = 0;
          for (int i = 0; i < names.Length; i++)
          {
            var t = names[i];
            if (t.Contains("VCP")) nb++;
            if (t.Contains("Serial")) nb++;
          }
          if (!_fulllist)
            stringser = new string[nb];
          else
            stringser = new string[names.Length];

          nb = 0;
          for (int i = 0; i < names.Length; i++)
          {
            if (_fulllist == false)
            {
              var t = names[i];

              if (t.Contains("VCP")) stringser[nb++] = (String)serialcomm.GetValue(names[i]);
              if (t.Contains("Serial")) stringser[nb++] = (String)serialcomm.GetValue(names[i]);
            }
            else
            {
              stringser[i] = (String)serialcomm.GetValue(names[i]);
            }

          }
        }
      }
      finally
      {
        if (HKLM != null) HKLM.Close();
        if (serialcomm != null) serialcomm.Close();

        System.Security.CodeAccessPermission.RevertAssert();
      }

      // When the key cannot be opened, callers get an empty array instead of null, so their loops
      // simply find nothing.
      if (stringser == null) stringser = new string[0];
      return stringser;
    }
    /// <summary>
    /// Mirrors the Win32 DEV_BROADCAST_HDR: three 32-bit fields giving the structure size, the
    /// device type and a reserved word.
    /// </summary>
    public struct DEV_BROADCAST_HDR
    {
      internal uint dbch_size;
      internal uint dbch_devicetype;
      internal uint dbch_reserved;
      private void Init()
      {
        this.dbch_size = 0;
        this.dbch_devicetype = 0;
        this.dbch_reserved = 0;
      }
    }

    protected struct DEV_BROADCAST_PORT_Fixed
    {
      public uint dbcp_size;
      public uint dbcp_devicetype;
      public uint dbcp_reserved;
    }
    /// <summary>
    /// Win32 WM_DEVICECHANGE event codes for a device arrival and a completed removal, and the
    /// device type of a port.
    /// </summary>
    const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
    const int DBT_DEVICEARRIVAL = 0x8000;
    const uint DBT_DEVTYP_PORT = 3;


    /// <summary>
    /// Msg_WParam is the event code of a WM_DEVICECHANGE message and Msg_LParam points to its
    /// broadcast structure. Only arrivals and removals are read; any other code returns without a
    /// notification.
    /// </summary>
    public void Check_DeviceChange(int Msg_WParam, IntPtr Msg_LParam)
    {
      string scomDevice = string.Empty;
      uint uwsize;
      byte[] mystr;

      bool DetectSerial;
      bool interested = false;
      DetectSerial = false;

      switch (Msg_WParam)
      {
        case DBT_DEVICEARRIVAL:
        case DBT_DEVICEREMOVECOMPLETE:
          interested = true;
          DEV_BROADCAST_HDR hdr = (DEV_BROADCAST_HDR)System.Runtime.InteropServices.Marshal.PtrToStructure(Msg_LParam, typeof(DEV_BROADCAST_HDR));
          if (hdr.dbch_devicetype == DBT_DEVTYP_PORT)
          {
            // The whole structure is copied byte by byte, using the size that its own header
            // reports.
            uwsize = hdr.dbch_size;
            mystr = new byte[uwsize];
            for (int i = 0; i < uwsize; i++)
            {
              mystr[i] = System.Runtime.InteropServices.Marshal.ReadByte(Msg_LParam + i);
            }
            // Byte 0 is the low byte of the size field and byte 4 the low byte of the device type.
            // Both must match before the name is read, so sizes of 256 bytes or more fail here.
            if (mystr[0] == uwsize)
              if (mystr[4] == DBT_DEVTYP_PORT)
              {
                // Every nonzero byte from offset 8 on becomes one character, so the zero bytes of
                // a UTF-16 name drop out. For example, the bytes 'C',0,'O',0,'M',0,'3',0 give
                // "COM3".
                for (int l = 8; l < uwsize; l++)
                {
                  if (mystr[l] != 0) scomDevice += ((char)mystr[l]).ToString();
                }
                DetectSerial = true;
              }
          }
          break;
      }

      if (DetectSerial == true)
      {
        if (Msg_WParam == DBT_DEVICEARRIVAL)
        {
          Add(scomDevice);
        }
        if (Msg_WParam == DBT_DEVICEREMOVECOMPLETE)
        {
          Remove(scomDevice);
        }
      }
      else if (interested == true)
      {
        // Reached for an arrival or removal that is not a port, or when the size or type check
        // fails.
        MotherNotify(__DEVICE_UNKNOW__, 0, "");
      }
    }
    #endregion

    #region CENTRALE DE COMMUNICATION
    private void Set_Indicateur(int Code_) => MotherNotify(__SET_INDICATEUR__, Code_);

    /// <summary>
    /// For calls that need no port name and whose returned text is not used.
    /// </summary>
    private bool ComFunction(int WhatToDo_)
    {
      string IoInfos = string.Empty;
      return ComFunction(WhatToDo_, ref IoInfos);
    }

    private bool ComFunction(int WhatToDo_, ref string Information_)
    {
      String Information;
      switch (WhatToDo_)
      {
        case __D_CLOSE__:
          Information = MotherNotify(__DIAL_FUNCTION__, __D_CLOSE__);
          return string.IsNullOrEmpty(Information);
        case __D_OPEN__:
          var portname = Information_;
          Information = MotherNotify(__DIAL_FUNCTION__, __D_OPEN__, portname);
          return string.IsNullOrEmpty(Information);
        case __D_ISITOPEN__:
          Information = MotherNotify(__DIAL_FUNCTION__, __D_ISITOPEN__);
          return string.IsNullOrEmpty(Information);
        // The owner's reply is copied into Information_ only when it is not empty, so the caller's
        // value, such as "none" in the constructor, stays as it was otherwise.
        case __D_WHATISTHEPORT__:
          Information = MotherNotify(__DIAL_FUNCTION__, __D_WHATISTHEPORT__);
          if (string.IsNullOrEmpty(Information))
          {
            return false;
          }
          Information_ = Information;
          return true;
        default:
          return false;
      }
    }
    private void Debug(string texte_) => MotherNotify(__NOTIFY_DEBUG__, 0, texte_);
    #endregion

    #region Evenements
    private void Sb_PortList_DropDown(object sender, EventArgs e) => Open();
    private void Sb_PortList_DropDownClosed(object sender, EventArgs e) => Close();
    #endregion

    #region Functions public
    /// <summary>
    /// Reads the registry again on each call and compares names after uppercasing both, so "com3"
    /// matches "COM3".
    /// </summary>
    public bool IsPortInListe(String port)
    {
      var list = GetPortComList(true);
      foreach (string item in list)
      {
        if (port.ToUpper().CompareTo(item.ToUpper()) == 0) return true;
      }
      return false;
    }
    #endregion
  }
}
