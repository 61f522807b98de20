// Stand-in for Microsoft POS for .NET's CashDrawer: its file holds "open" or "closed";
// writing "closed" into it shuts the drawer by hand.
using System.IO;

namespace Microsoft.PointOfService
{
    public class CashDrawer : PosCommon
    {
        internal CashDrawer(string filePath) : base(filePath)
        {
        }

        public bool DrawerOpened
        {
            get { return File.ReadAllText(FilePath).Trim() == "open"; }
        }

        public void OpenDrawer()
        {
            File.WriteAllText(FilePath, "open");
        }
    }
}
