/*
 * Declares a single operation that opens a help URL given a parent control.
 */
using System.Windows.Forms;

namespace CLRTools
{
    public interface IHelpUIProxy
    {
        void OpenHelpUrl(string aUrl, Control aParentCtrl);
    }
}
