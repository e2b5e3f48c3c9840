/*
 * View model contract exposing whether it can be tapped and an async tap handler.
 */
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public interface ITappableVM
    {
        bool CanTap { get; }

        Task Tapped();
    }
}
