// Stand-in for NTwain.PlatformInfo (NTwain, a TWAIN library that is not served): the choice between
// the old and the new TWAIN driver manager. The stand-in has a single manager, so the choice is kept
// but changes nothing.
namespace NTwain
{
    public class PlatformInfo
    {
        public static PlatformInfo Current { get; } = new PlatformInfo();

        public bool PreferNewDSM { get; set; } = true;
    }
}
