using System.Collections.Generic;

namespace Melratra
{
    public partial class WindowManager
    {
        /// <summary>
        /// The program's browser windows, in the order they were opened.
        /// </summary>
        public IEnumerator<OCWinBase> GetEnumerator()
        {
            return ProgramWindows.GetEnumerator();
        }
    }
}
