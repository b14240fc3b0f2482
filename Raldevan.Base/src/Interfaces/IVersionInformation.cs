using System;

namespace Raldevan.Base.Interfaces
{
    public interface IVersionInformation
    {
        /// <summary>
        /// This is the full Version object; the string members below give preformatted forms of it
        /// for different places.
        /// </summary>
        Version FullVersionNumber { get; }

        string MajorMinorPatchVersionNumber { get; }
        string LogoPopUpVersionNumber { get; }
        string BuildVersion { get; }
        string Title { get; }
        string FullVersionString { get; }
        string Description { get; }
        string Product { get; }
        string Copyright { get; }
        string Company { get; }
        string AboutBoxVersion { get; }
    }
}
