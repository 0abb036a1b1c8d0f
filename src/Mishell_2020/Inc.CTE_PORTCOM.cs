namespace DaldeTia.MiShell_2020
{
    static class CTE_PORTCOM
    {
    //-----------------------------------------------------------------
    // IHM ListeCOM
    //-----------------------------------------------------------------
    public const int __NOTIFY_DEBUG__ = 0x987A; // thread->ctrlList
    public const int __WARNING_LISTALTERED__ = 0x987B;
    public const int __SET_INDICATEUR__ = 0x987C;
    public const int __DIAL_FUNCTION__ = 0x987D;
    public const int __DEVICE_ADD__ = 0x987E; // Via la gestion de la sonde WM_DEVICECHANGE
    public const int __DEVICE_REMOVE__ = 0x987F; // Via la gestion de la sonde WM_DEVICECHANGE
    public const int __DEVICE_UNKNOW__ = 0x9880;


    // Valeur pour l'indicateur des ports
    public const int __I_NONE__ = 1;
    public const int __I_EXIST__ = 2;
    public const int __I_FAILED__ = 3;
    public const int __I_ISSET__ = 4; // pour ---
    public const int __I_NEEDCONFIRM__ = 5; // pour ***
    /// <summary>
    /// The dial values reuse 1 to 4, so they must not be mixed with the indicator values.
    /// </summary>
    public const int __D_CLOSE__ = 1;
    public const int __D_OPEN__ = 2;
    public const int __D_WHATISTHEPORT__ = 3;
    public const int __D_ISITOPEN__ = 4;
    }
}
