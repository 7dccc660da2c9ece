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

    /// <summary>Who the application is, as told to the driver manager.</summary>
    public class TWIdentity
    {
        public string ProductName { get; private set; }

        public string Version { get; private set; }

        public DataGroups DataGroup { get; private set; }

        public static TWIdentity CreateFromAssembly(DataGroups supportedGroups, Assembly assembly)
        {
            var name = assembly?.GetName();
            return new TWIdentity
            {
                ProductName = name?.Name,
                Version = name?.Version?.ToString(),
                DataGroup = supportedGroups
            };
        }
    }
}
