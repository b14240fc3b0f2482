/*
 * Supplies version and assembly metadata for display, all read by reflection from the assembly
 * that contains this class. The full version is read once and cached in a static field shared by
 * every instance. Each text property below formats that one value differently.
 */
using Raldevan.Base.Interfaces;
using System;
using System.IO;
using System.Reflection;

namespace Raldevan.Shared.Models;

public class VersionInformation : IVersionInformation
{
    /// <summary>
    /// Static, so the reflection lookup runs at most once per process in the usual case, and every
    /// instance returns the same version.
    /// </summary>
    private static Version? _fullVersionNumber;

    public Version FullVersionNumber => _fullVersionNumber ??= ReadFullVersionNumberFromAssemblyInfo();

    public string MajorMinorPatchVersionNumber => ExtractMajorMinorPatchVersionNumber(FullVersionNumber);
    public string LogoPopUpVersionNumber => FormatForLogoPopup(FullVersionNumber);
    public string BuildVersion => $"{FullVersionNumber.Build}";
    public string AboutBoxVersion => $"{FullVersionNumber.Major}.{FullVersionNumber.Minor}.{FullVersionNumber.Build} ({FullVersionNumber.Revision})";

    private string ExtractMajorMinorPatchVersionNumber(Version? fullVersionNumber)
    {
        return $"{fullVersionNumber?.Major}.{fullVersionNumber?.Minor}.{fullVersionNumber?.Build}";
    }

    private string FormatForLogoPopup(Version? fullVersionNumber)
    {
        return $"Release {fullVersionNumber}";
    }

    private Version ReadFullVersionNumberFromAssemblyInfo()
    {
        // GetExecutingAssembly is the assembly holding this code, not necessarily the program's
        // entry assembly. A null version becomes new Version(), which is 0.0.
        Version? version = Assembly.GetExecutingAssembly().GetName().Version;

        return version ?? new Version();
    }

    public string Title
    {
        get
        {
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            if (attributes.Length > 0)
            {
                var titleAttribute = (AssemblyTitleAttribute)attributes[0];
                // An empty title falls through to the assembly's file name without its extension,
                // the same as having no attribute.
                if (titleAttribute.Title != "")
                {
                    return titleAttribute.Title;
                }
            }
            return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
        }
    }

    public string FullVersionString => FullVersionNumber.ToString() ?? "";

    public string Description
    {
        get
        {
            // This getter and the three after it return an empty string when the attribute is
            // absent, and read only the first attribute found.
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            return ((AssemblyDescriptionAttribute)attributes[0]).Description;
        }
    }

    public string Product
    {
        get
        {
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            return ((AssemblyProductAttribute)attributes[0]).Product;
        }
    }

    public string Copyright
    {
        get
        {
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
        }
    }

    public string Company
    {
        get
        {
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            return ((AssemblyCompanyAttribute)attributes[0]).Company;
        }
    }
}
