// The Resource class that the Android build generates from Resources/ (layouts, mipmap, styles)
// and the ids those layouts declare.
namespace DalsaVia.Droid
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int sliding_tabs = 0x7f080001;
            public const int toolbar = 0x7f080002;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f0a0001;
            public const int Toolbar = 0x7f0a0002;
        }

        public partial class Mipmap
        {
            public const int dalsavia_logo = 0x7f0c0001;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f0f0001;
        }
    }
}
