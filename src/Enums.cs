namespace MyLib2018
{
    /// <summary>
    /// Where a time read stands; CNetMomitor2.ClearTimeRead waits on it.
    /// </summary>
    public enum TimeReadState
    {
        GetSetState,
        TimeReadEn,
        TimeReadOUT
    }

    /// <summary>
    /// The exchange in flight; ClientRecThread routes each reply by it.
    /// </summary>
    public enum enExeStatus
    {
        FREE,
        RADIO,
        GETDHCPASK,
        GETGATEWAYASK,
        GETMASKASK,
        GETIPASK,
        GETDIPASK,
        GETPINGSTATASK,
        GETNAMEASK,
        GETPOWRSTSETASK,
        GETPINGPARAM,
        GETTIMEASK,
        GETLINKSTATASK,
        GETSTACHASK,
        GETTIMESWASK,
        GETTIMESW2ASK,
        SETDHCPASK,
        SETGATEWAYASK,
        SETMASKASK,
        SETIPASK,
        SETDIPASK,
        SETNAMEASK,
        SETPINGPARAM,
        SETPOWRSTSETASK,
        SETTIMEASK,
        SETWDGRESTARTASK,
        DEFAULTASK,
        RSTASK,
        MANUALSENDASK
    }

    public enum enSoftSystemType
    {
        UpgradeFirmware433Soft
    }
}
