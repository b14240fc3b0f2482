using StrawberryShake;
using StrawberryShake.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// Immutable result record for one watched desktop program. The constructor stores the lists
    /// and the taxonomy reference as given, and no setter exists to change them later.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry : global::System.IEquatable<GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry>, IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry, IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries
    {
        /// <summary>
        /// Nullable int and bool members carry "not set" as null, separate from 0 or false.
        /// </summary>
        public GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry(string process, string windowTitle, int? titleBarPollingIntervalSeconds, global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries> accessibilitySignatureMetadataEntries, global::System.Collections.Generic.IReadOnlyList<string> ignoreTitles, global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy suggestedTaxonomy, string titleBarTemplate, string descriptionTemplate, bool? imageCapture)
        {
            Process = process;
            WindowTitle = windowTitle;
            TitleBarPollingIntervalSeconds = titleBarPollingIntervalSeconds;
            AccessibilitySignatureMetadataEntries = accessibilitySignatureMetadataEntries;
            IgnoreTitles = ignoreTitles;
            SuggestedTaxonomy = suggestedTaxonomy;
            TitleBarTemplate = titleBarTemplate;
            DescriptionTemplate = descriptionTemplate;
            ImageCapture = imageCapture;
        }

        public string Process { get; }

        public string WindowTitle { get; }

        public int? TitleBarPollingIntervalSeconds { get; }

        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries> AccessibilitySignatureMetadataEntries { get; }

        public global::System.Collections.Generic.IReadOnlyList<string> IgnoreTitles { get; }

        public global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy SuggestedTaxonomy { get; }

        public string TitleBarTemplate { get; }

        public string DescriptionTemplate { get; }

        public bool? ImageCapture { get; }

        /// <summary>
        /// Value equality over every member. It must stay consistent with GetHashCode, so any
        /// member added here also needs adding there.
        /// </summary>
        public virtual bool Equals(GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry? other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact-type test makes an instance of a derived class never equal to a base
            // instance, even when every member matches. This keeps Equals symmetric.
            if (other.GetType() != GetType())
            {
                return false;
            }

            // Members are compared in declaration order and stop at the first mismatch. Lists are
            // delegated to ComparisonHelper.SequenceEqual, and nested taxonomy entries use their
            // own value Equals.
            return Process.Equals(other.Process) &&
                WindowTitle.Equals(other.WindowTitle) &&
                #pragma warning disable CS8073
                object.Equals(TitleBarPollingIntervalSeconds, other.TitleBarPollingIntervalSeconds) &&
                #pragma warning restore CS8073
                global::StrawberryShake.Internal.ComparisonHelper.SequenceEqual(AccessibilitySignatureMetadataEntries, other.AccessibilitySignatureMetadataEntries) &&
                global::StrawberryShake.Internal.ComparisonHelper.SequenceEqual(IgnoreTitles, other.IgnoreTitles) &&
                (SuggestedTaxonomy == null && other.SuggestedTaxonomy == null ||
                SuggestedTaxonomy != null &&
                SuggestedTaxonomy.Equals(other.SuggestedTaxonomy)) &&
                (TitleBarTemplate == null && other.TitleBarTemplate == null ||
                TitleBarTemplate != null &&
                TitleBarTemplate.Equals(other.TitleBarTemplate)) &&
                (DescriptionTemplate == null && other.DescriptionTemplate == null ||
                DescriptionTemplate != null &&
                DescriptionTemplate.Equals(other.DescriptionTemplate)) &&
                #pragma warning disable CS8073
                object.Equals(ImageCapture, other.ImageCapture);
                #pragma warning restore CS8073
        }

        /// <summary>
        /// Shares the null, identity and exact-type checks with the typed overload, so the cast at
        /// the end cannot fail.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets 397 * GetHashCode() wrap on overflow. For example, 397 * 10,000,000
            // exceeds int.MaxValue and wraps to a negative number instead of throwing in a checked
            // build.
            unchecked
            {
                // The start value is 5, and a null member adds nothing. A record whose optional
                // members are all null and whose lists are null or empty keeps 5 plus only the
                // required members' share.
                int hash = 5;

                // Process and WindowTitle are hashed and compared without a null check, so both
                // must be non-null or GetHashCode and Equals throw NullReferenceException.
                hash ^= 397 * Process.GetHashCode();

                hash ^= 397 * WindowTitle.GetHashCode();

                if (TitleBarPollingIntervalSeconds != null)
                {
                    hash ^= 397 * TitleBarPollingIntervalSeconds.GetHashCode();
                }

                // Combining items by XOR ignores their order, and equal items cancel. For example,
                // an item hashing to h adds 397*h twice, and x ^ a ^ a == x, so ["a","a"] hashes
                // the same as an empty list. This only causes collisions; equal records still get
                // equal hashes.
                if (AccessibilitySignatureMetadataEntries != null)
                {
                    foreach (global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries item in AccessibilitySignatureMetadataEntries)
                    {
                        hash ^= 397 * item.GetHashCode();

                    }
                }

                if (IgnoreTitles != null)
                {
                    foreach (string item in IgnoreTitles)
                    {
                        hash ^= 397 * item.GetHashCode();

                    }
                }

                if (SuggestedTaxonomy != null)
                {
                    hash ^= 397 * SuggestedTaxonomy.GetHashCode();
                }

                if (TitleBarTemplate != null)
                {
                    hash ^= 397 * TitleBarTemplate.GetHashCode();
                }

                if (DescriptionTemplate != null)
                {
                    hash ^= 397 * DescriptionTemplate.GetHashCode();
                }

                if (ImageCapture != null)
                {
                    hash ^= 397 * ImageCapture.GetHashCode();
                }

                return hash;
            }
        }
    }
}
namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// Immutable result record for one watched website. ApplicationName is hashed
    /// without a null guard, so hashing needs it non-null. DisplayName, group, templates and taxonomy may be
    /// null and are then skipped.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry : global::System.IEquatable<GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry>, IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry, IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries
    {
        public GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry(string applicationName, string? displayName, global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures> metadataSignatures, global::System.Collections.Generic.IReadOnlyList<string> ignoreTitles, global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy suggestedTaxonomy, string titleBarTemplate, string descriptionTemplate, string group, bool? imageCapture)
        {
            ApplicationName = applicationName;
            DisplayName = displayName;
            MetadataSignatures = metadataSignatures;
            IgnoreTitles = ignoreTitles;
            SuggestedTaxonomy = suggestedTaxonomy;
            TitleBarTemplate = titleBarTemplate;
            DescriptionTemplate = descriptionTemplate;
            Group = group;
            ImageCapture = imageCapture;
        }

        public string ApplicationName { get; }

        public string? DisplayName { get; }

        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures> MetadataSignatures { get; }

        public global::System.Collections.Generic.IReadOnlyList<string> IgnoreTitles { get; }

        public global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy SuggestedTaxonomy { get; }

        public string TitleBarTemplate { get; }

        public string DescriptionTemplate { get; }

        public string Group { get; }

        public bool? ImageCapture { get; }

        public virtual bool Equals(GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry? other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            // Same member-by-member comparison as the desktop entry, with Group added before
            // ImageCapture.
            return ApplicationName.Equals(other.ApplicationName) &&
                string.Equals(DisplayName, other.DisplayName) &&
                global::StrawberryShake.Internal.ComparisonHelper.SequenceEqual(MetadataSignatures, other.MetadataSignatures) &&
                global::StrawberryShake.Internal.ComparisonHelper.SequenceEqual(IgnoreTitles, other.IgnoreTitles) &&
                (SuggestedTaxonomy == null && other.SuggestedTaxonomy == null ||
                SuggestedTaxonomy != null &&
                SuggestedTaxonomy.Equals(other.SuggestedTaxonomy)) &&
                (TitleBarTemplate == null && other.TitleBarTemplate == null ||
                TitleBarTemplate != null &&
                TitleBarTemplate.Equals(other.TitleBarTemplate)) &&
                (DescriptionTemplate == null && other.DescriptionTemplate == null ||
                DescriptionTemplate != null &&
                DescriptionTemplate.Equals(other.DescriptionTemplate)) &&
                (Group == null && other.Group == null ||
                Group != null &&
                Group.Equals(other.Group)) &&
                #pragma warning disable CS8073
                object.Equals(ImageCapture, other.ImageCapture);
                #pragma warning restore CS8073
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 5;

                hash ^= 397 * ApplicationName.GetHashCode();

                if (DisplayName != null)
                {
                    hash ^= 397 * DisplayName.GetHashCode();
                }

                // A null list and an empty list both leave the hash unchanged, so they collide.
                // Equals still decides between them.
                if (MetadataSignatures != null)
                {
                    foreach (global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures item in MetadataSignatures)
                    {
                        hash ^= 397 * item.GetHashCode();

                    }
                }

                if (IgnoreTitles != null)
                {
                    foreach (string item in IgnoreTitles)
                    {
                        hash ^= 397 * item.GetHashCode();

                    }
                }

                if (SuggestedTaxonomy != null)
                {
                    hash ^= 397 * SuggestedTaxonomy.GetHashCode();
                }

                if (TitleBarTemplate != null)
                {
                    hash ^= 397 * TitleBarTemplate.GetHashCode();
                }

                if (DescriptionTemplate != null)
                {
                    hash ^= 397 * DescriptionTemplate.GetHashCode();
                }

                if (Group != null)
                {
                    hash ^= 397 * Group.GetHashCode();
                }

                if (ImageCapture != null)
                {
                    hash ^= 397 * ImageCapture.GetHashCode();
                }

                return hash;
            }
        }
    }
}
namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// Entry pairing an accessibility signature with the metadata field it feeds. Every member is
    /// null-guarded in both Equals and GetHashCode, so all-null entries compare equal and hash to
    /// 5.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry : global::System.IEquatable<GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry>, IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry, IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries
    {
        public GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry(string accessibilitySignature, string metadataField, bool? newActivity)
        {
            AccessibilitySignature = accessibilitySignature;
            MetadataField = metadataField;
            NewActivity = newActivity;
        }

        public string AccessibilitySignature { get; }

        public string MetadataField { get; }

        public bool? NewActivity { get; }

        public virtual bool Equals(GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry? other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            // The null-or-equal pattern treats two null strings as equal without dereferencing
            // either one.
            return (AccessibilitySignature == null && other.AccessibilitySignature == null ||
                AccessibilitySignature != null &&
                AccessibilitySignature.Equals(other.AccessibilitySignature)) &&
                (MetadataField == null && other.MetadataField == null ||
                MetadataField != null &&
                MetadataField.Equals(other.MetadataField)) &&
                #pragma warning disable CS8073
                object.Equals(NewActivity, other.NewActivity);
                #pragma warning restore CS8073
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 5;

                if (AccessibilitySignature != null)
                {
                    hash ^= 397 * AccessibilitySignature.GetHashCode();
                }

                if (MetadataField != null)
                {
                    hash ^= 397 * MetadataField.GetHashCode();
                }

                if (NewActivity != null)
                {
                    hash ^= 397 * NewActivity.GetHashCode();
                }

                return hash;
            }
        }
    }
}
namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// Suggested category path for a desktop program. All five strings are null-guarded in Equals
    /// and GetHashCode, even though only Mechanism is declared nullable.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry : global::System.IEquatable<GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry>, IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry, IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy
    {
        public GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry(string domain, string source, string category, string technology, string mechanism)
        {
            Domain = domain;
            Source = source;
            Category = category;
            Technology = technology;
            Mechanism = mechanism;
        }

        public string Domain { get; }

        public string Source { get; }

        public string Category { get; }

        public string Technology { get; }

        public string? Mechanism { get; }

        public virtual bool Equals(GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry? other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            // Comparison is ordinal and case-sensitive through string.Equals, so "Dev" and "dev"
            // differ.
            return (Domain == null && other.Domain == null ||
                Domain != null &&
                Domain.Equals(other.Domain)) &&
                (Source == null && other.Source == null ||
                Source != null &&
                Source.Equals(other.Source)) &&
                (Category == null && other.Category == null ||
                Category != null &&
                Category.Equals(other.Category)) &&
                (Technology == null && other.Technology == null ||
                Technology != null &&
                Technology.Equals(other.Technology)) &&
                (Mechanism == null && other.Mechanism == null ||
                Mechanism != null &&
                Mechanism.Equals(other.Mechanism));
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((GetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 5;

                // Fields are XOR-combined, so swapping two values between fields leaves the hash
                // the same. For example, Domain "a" with Source "b" hashes like Domain "b" with
                // Source "a".
                if (Domain != null)
                {
                    hash ^= 397 * Domain.GetHashCode();
                }

                if (Source != null)
                {
                    hash ^= 397 * Source.GetHashCode();
                }

                if (Category != null)
                {
                    hash ^= 397 * Category.GetHashCode();
                }

                if (Technology != null)
                {
                    hash ^= 397 * Technology.GetHashCode();
                }

                if (Mechanism != null)
                {
                    hash ^= 397 * Mechanism.GetHashCode();
                }

                return hash;
            }
        }
    }
}
namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// Website counterpart of the accessibility metadata entry, with identical equality and hashing
    /// rules.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry : global::System.IEquatable<GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry>, IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry, IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures
    {
        public GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry(string accessibilitySignature, string metadataField, bool? newActivity)
        {
            AccessibilitySignature = accessibilitySignature;
            MetadataField = metadataField;
            NewActivity = newActivity;
        }

        public string AccessibilitySignature { get; }

        public string MetadataField { get; }

        public bool? NewActivity { get; }

        public virtual bool Equals(GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry? other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            return (AccessibilitySignature == null && other.AccessibilitySignature == null ||
                AccessibilitySignature != null &&
                AccessibilitySignature.Equals(other.AccessibilitySignature)) &&
                (MetadataField == null && other.MetadataField == null ||
                MetadataField != null &&
                MetadataField.Equals(other.MetadataField)) &&
                #pragma warning disable CS8073
                object.Equals(NewActivity, other.NewActivity);
                #pragma warning restore CS8073
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 5;

                if (AccessibilitySignature != null)
                {
                    hash ^= 397 * AccessibilitySignature.GetHashCode();
                }

                if (MetadataField != null)
                {
                    hash ^= 397 * MetadataField.GetHashCode();
                }

                if (NewActivity != null)
                {
                    hash ^= 397 * NewActivity.GetHashCode();
                }

                return hash;
            }
        }
    }
}
namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// Website counterpart of the taxonomy entry. Its equality and hashing match the desktop
    /// version member for member.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry : global::System.IEquatable<GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry>, IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry, IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy
    {
        public GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry(string domain, string source, string category, string technology, string mechanism)
        {
            Domain = domain;
            Source = source;
            Category = category;
            Technology = technology;
            Mechanism = mechanism;
        }

        public string Domain { get; }

        public string Source { get; }

        public string Category { get; }

        public string Technology { get; }

        public string? Mechanism { get; }

        public virtual bool Equals(GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry? other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            return (Domain == null && other.Domain == null ||
                Domain != null &&
                Domain.Equals(other.Domain)) &&
                (Source == null && other.Source == null ||
                Source != null &&
                Source.Equals(other.Source)) &&
                (Category == null && other.Category == null ||
                Category != null &&
                Category.Equals(other.Category)) &&
                (Technology == null && other.Technology == null ||
                Technology != null &&
                Technology.Equals(other.Technology)) &&
                (Mechanism == null && other.Mechanism == null ||
                Mechanism != null &&
                Mechanism.Equals(other.Mechanism));
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((GetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 5;

                if (Domain != null)
                {
                    hash ^= 397 * Domain.GetHashCode();
                }

                if (Source != null)
                {
                    hash ^= 397 * Source.GetHashCode();
                }

                if (Category != null)
                {
                    hash ^= 397 * Category.GetHashCode();
                }

                if (Technology != null)
                {
                    hash ^= 397 * Technology.GetHashCode();
                }

                if (Mechanism != null)
                {
                    hash ^= 397 * Mechanism.GetHashCode();
                }

                return hash;
            }
        }
    }
}
namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// Converts LogLevel between the enum and its upper-case wire names in both directions. A new
    /// schema member needs an arm in both Parse and Format, or it throws when it is read or sent.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class LogLevelSerializer : global::StrawberryShake.Serialization.IInputValueFormatter, global::StrawberryShake.Serialization.ISerializer, global::StrawberryShake.Serialization.ILeafValueParser<string, LogLevel>
    {
        /// <summary>
        /// This name is how the serializer is matched to the schema enum, so it must match the
        /// GraphQL type name exactly.
        /// </summary>
        public string TypeName { get; } = "LogLevel";

        public LogLevel Parse(string serializedValue)
        {
            // Matching is exact and case-sensitive, so "debug" or " INFO" fall through to the
            // throw. Each wire string here must stay paired with the one Format emits, or values
            // will not round-trip.
            return serializedValue switch
            {
                "DEBUG" => LogLevel.Debug,
                "ERROR" => LogLevel.Error,
                "INFO" => LogLevel.Info,
                "WARN" => LogLevel.Warn,
                _ => throw new global::StrawberryShake.GraphQLClientException("String value '" + serializedValue + "' can't be converted to enum LogLevel")
            };
        }

        public object Format(object runtimeValue)
        {
            // Takes object, so a value that is not a LogLevel, or a numeric cast to an undefined
            // member such as (LogLevel)99, reaches the default arm and throws
            // GraphQLClientException instead of returning null.
            return runtimeValue switch
            {
                LogLevel.Debug => "DEBUG",
                LogLevel.Error => "ERROR",
                LogLevel.Info => "INFO",
                LogLevel.Warn => "WARN",
                _ => throw new global::StrawberryShake.GraphQLClientException($"Enum LogLevel value '{runtimeValue}' can't be converted to string")
            };
        }
    }
}
