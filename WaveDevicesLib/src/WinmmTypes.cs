/// <summary>
/// The winmm structures that NativeMethods' declarations pass, in winmm's layout.
/// </summary>
public unsafe struct tagWAVEINCAPSW
{
    public ushort wMid;
    public ushort wPid;
    public uint vDriverVersion;
    public fixed char szPname[32];
    public uint dwFormats;
    public ushort wChannels;
    public ushort wReserved1;
}

public unsafe struct tagWAVEOUTCAPSW
{
    public ushort wMid;
    public ushort wPid;
    public uint vDriverVersion;
    public fixed char szPname[32];
    public uint dwFormats;
    public ushort wChannels;
    public ushort wReserved1;
    public uint dwSupport;
}

/// <summary>
/// Opaque wave device handles; a device index cast to one stands for the device.
/// </summary>
internal struct HWAVEIN__
{
}

internal struct HWAVEOUT__
{
}
