/*
 * Declares the Animation class, which has no members.
 */
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Timers;

namespace Mivinex.WinForm.Animations
{
    public class Animation
    {
    }
}
