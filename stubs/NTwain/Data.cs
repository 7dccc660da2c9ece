// Stand-in for NTwain.Data (NTwain, a TWAIN library that is not served): the identity an application
// gives the driver manager and the TWAIN codes that the session and its sources answer with.
using System.Reflection;

namespace NTwain.Data
{
    /// <summary>Kinds of data an application asks for.</summary>
    [System.Flags]
    public enum DataGroups
    {
        Image = 2
    }

    public enum ReturnCode
    {
        Success = 0,
        Failure = 1
    }

    public enum SourceEnableMode
    {
        ShowUI
    }

    /// <summary>How a page travels from the source to the application.</summary>
    public enum XferMech
    {
        Native
    }

    /// <summary>Image file formats; a native transfer carries a bitmap.</summary>
    public enum FileFormat
    {
        Bmp
    }

    /// <summary>Who the application is, as told to the driver manager; the stand-in manager asks
    /// nothing of it.</summary>
    public class TWIdentity
    {
        public static TWIdentity CreateFromAssembly(DataGroups supportedGroups, Assembly assembly)
        {
            return new TWIdentity();
        }
    }
}
