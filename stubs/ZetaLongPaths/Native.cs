// Stand-in for ZetaLongPaths.Native (ZetaLongPaths library, not served): the flags that its file
// helpers take and give, with the values of the Windows file API.
using System;

namespace ZetaLongPaths.Native
{
    public enum CreationDisposition : uint
    {
        CreateAlways = 2,
        OpenExisting = 3
    }

    [Flags]
    public enum FileAccess : uint
    {
        GenericRead = 0x80000000,
        GenericWrite = 0x40000000
    }

    [Flags]
    public enum FileShare : uint
    {
        None = 0,
        Read = 1,
        Write = 2
    }

    [Flags]
    public enum FileAttributes : uint
    {
        Hidden = 0x2,
        System = 0x4,
        Directory = 0x10,
        Temporary = 0x100
    }
}
