/*
 * Shows the login view with a reason and optional message, or the logged-in view.
 */
using Raldevan.Base.Enums;

namespace Raldevan.Base.Interfaces
{
    public interface ILoginService
    {
        void ShowLogin(LoginReason reason, string customMessage = null);
        void ShowLoggedInView();
    }
}
