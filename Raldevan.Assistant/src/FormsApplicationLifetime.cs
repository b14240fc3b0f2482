using Raldevan.Interfaces;

namespace Raldevan.Assistant;

public class FormsApplicationLifetime : IFormsApplicationLifetime
{
    /// <summary>
    /// Closes all forms and ends the message loop on this thread.
    /// </summary>
    public void Exit()
    {
        Application.Exit();
    }

}
