// Stand-in for KizunaMod, the other mod whose texts the plugin translates. It knows English only, so
// both Now and Pick give the English text. Not inlined, so Harmony's patches reach every caller.
using System.Runtime.CompilerServices;

namespace KizunaMod
{
    public static class KizunaBook
    {
        public class Text
        {
            public string en;
            public string Now { [MethodImpl(MethodImplOptions.NoInlining)] get { return en; } }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Pick(string local, string english) { return english; }
    }
}
