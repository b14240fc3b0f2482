namespace Raldevan.Interfaces.Views;

/// <summary>
/// A window the navigator shows, hides and brings forward.
/// </summary>
public interface IBaseFormView
{
    void Show();
    void Hide();
    void Activate();
    bool Visible { get; }
}

public interface ILoginFormView : IBaseFormView
{
}

public interface ILoggedInFormView : IBaseFormView
{
}

/// <summary>
/// A dialog the navigator opens modally.
/// </summary>
public interface IAboutBoxFormView
{
    bool Visible { get; }
    void ShowModal();
}

public interface IPreflightChecksFormView
{
    bool Visible { get; }
    void ShowModal();
}
