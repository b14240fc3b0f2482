/*
 * Tells the WinRT interop layer how to expose certain managed collection and task types to native
 * code. A module initializer registers two lookup callbacks with ComWrappersSupport, once, when
 * the module loads. Each callback turns the incoming Type into its ToString() text and compares it
 * against fixed strings. One callback supplies the COM interface entries (IID plus vtable pointer)
 * for a matched type, and the other supplies the WinRT runtime class name. The two methods must
 * recognise the same names and agree on the interface, or a type could be given a vtable that
 * disagrees with its reported class name.
 */
using System;
using System.Threading.Tasks;

using ABI.System;
using ABI.System.Collections;

using Windows.Foundation;

using _InteropType_0 = Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries;
using _InteropType_1 = Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries;
using _InteropType_2 = Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries;
using _InteropType_3 = Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures;
using _InteropType_4 = Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries;
using _InteropType_5 = Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries;
using _InteropType_6 = Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentExcludedWebsiteEntries;
using _InteropType_7 = Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries;
using _InteropType_8 = Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures;
using _InteropType_9 = Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries;
using _InteropType_10 = Raldevan.Base.Interfaces.IFeatureSignInResult;

namespace WinRT.Raldevan_SharedGenericHelpers
{
    /// <summary>
    /// Holds no state; both lookups are pure functions of the type's string form, so they are safe
    /// to call repeatedly and from any thread.
    /// </summary>
    internal static class GlobalVtableLookup
    {
        /// <summary>
        /// ModuleInitializer makes the runtime call this once, before other code in this module
        /// runs, so the lookups are in place before any matched type is handed to native code.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeGlobalVtableLookup()
        {
            // From here on, ComWrappersSupport can ask LookupVtableEntries which interfaces to put
            // on the native wrapper it builds for a managed object of a given type.
            ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
            // Registered alongside the entries lookup so the class name a wrapper reports comes
            // from the same type list as its vtables.
            ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
        }

        /// <summary>
        /// Returns the interface entries for one type, or null when the type is not recognised. The
        /// type must not be null, because ToString is called on it without a check.
        /// </summary>
        private static global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] LookupVtableEntries(global::System.Type type)
        {
            // Matching uses Type.ToString(), not identity, so a closed generic renders with full
            // argument names, e.g. List<IFeatureSignInResult> becomes
            // "System.Collections.Generic.List`1[Raldevan.Base.Interfaces.IFeatureSignInResult]".
            // A derived class has a different string and will not match.
            string typeFullName = type.ToString();
            // String == is exact and case-sensitive. "System.Array" matches only the Array type
            // itself; a concrete array such as int[] renders as "System.Int32[]" and falls
            // through. Adding a type here without adding the same string in LookupRuntimeClassName
            // would leave its class name unresolved.
            if (typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentExcludedWebsiteEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentExcludedWebsiteEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries]" ||
                typeFullName == "System.Array" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Base.Interfaces.IFeatureSignInResult]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Base.Interfaces.IFeatureSignInResult]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries]")
            {
                // Builds a new array on every call. The two entries give the native side the
                // non-generic list and enumerable interfaces, so one wrapper answers
                // QueryInterface for both.
                return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                {
                    new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                    {
                        // The non-generic IList projection, which WinRT exposes as
                        // IBindableVector. This matches the class name that LookupRuntimeClassName
                        // returns for the same types.
                        IID = global::ABI.System.Collections.IListMethods.IID,
                        Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr
                    },
                    new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                    {
                        // The enumerable entry lets native callers iterate the collection as well
                        // as index into it. Without it, a QueryInterface for the iterable
                        // interface on these wrappers would find no entry here.
                        IID = global::ABI.System.Collections.IEnumerableMethods.IID,
                        Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr
                    }
                };
            }
            // Exact comparison again. A closed task such as Task<int> renders as
            // "System.Threading.Tasks.Task`1[System.Int32]", so it does not take this branch; only
            // a type whose string is exactly this text does.
            if (typeFullName == "System.Threading.Tasks.Task`1[T]")
            {
                // A single entry, so the wrapper offers just the disposable interface from this
                // lookup.
                return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                {
                    new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                    {
                        // The projected IDisposable, which WinRT sees as IClosable; this pairs
                        // with the class name returned for the same string in
                        // LookupRuntimeClassName.
                        IID = global::ABI.System.IDisposableMethods.IID,
                        Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr
                    },
                };
            }

            // Null signals "no entries from this lookup" for every type not listed above, rather
            // than an empty array.
            return null;
        }

        /// <summary>
        /// Mirrors LookupVtableEntries: same input form, same string tests, and it returns a WinRT
        /// interface name in place of the entries, or null when unmatched.
        /// </summary>
        private static string LookupRuntimeClassName(global::System.Type type)
        {
            // Uses the same ToString() form as the entries lookup, so a type matches here exactly
            // when it matches there.
            string typeFullName = type.ToString();
            // This list must stay identical to the one in LookupVtableEntries; a type listed in
            // only one of them would get vtables without a class name, or a class name without
            // vtables.
            if (typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentExcludedWebsiteEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentExcludedWebsiteEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries]" ||
                typeFullName == "System.Array" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Base.Interfaces.IFeatureSignInResult]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Base.Interfaces.IFeatureSignInResult]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries]" ||
                typeFullName == "System.Collections.Generic.List`1[Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures]" ||
                typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries]")
            {
                // Every listed collection reports the bindable vector interface, matching the
                // IList entry placed first in its vtable array.
                return "Microsoft.UI.Xaml.Interop.IBindableVector";
            }
            // Same exact-string test as the Task branch of LookupVtableEntries, with the same
            // limits on which task types it catches.
            if (typeFullName == "System.Threading.Tasks.Task`1[T]")
            {
                // The WinRT name of the closable interface whose entry the other lookup supplies
                // for this type.
                return "Windows.Foundation.IClosable";
            }

            // Null for any unlisted type, mirroring the entries lookup.
            return null;
        }
    }
}
