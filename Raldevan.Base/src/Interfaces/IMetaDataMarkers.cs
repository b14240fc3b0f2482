namespace Raldevan.Base.Interfaces;

/// <summary>
/// Metadata captured from a website.
/// </summary>
public interface IWebsiteMetaData
{
}

/// <summary>
/// Metadata captured from an email.
/// </summary>
public interface IEmailMetaData
{
}
