/*
 * At module load, registers two lookups with WinRT's ComWrappers support so that a
 * SqliteConnection is exposed through the IDisposable interface entry and reports the runtime
 * class name Windows.Foundation.IClosable; both lookups return null for every other type.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace WinRT.was_ai_toolsGenericHelpers
{
    internal static class GlobalVtableLookup
    {
        /// <summary>
        /// Module initializers run before any other code in this module, so both lookups are in
        /// place before a wrapper is created.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeGlobalVtableLookup()
        {
            ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
            ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
        }

        private static ComWrappers.ComInterfaceEntry[] LookupVtableEntries(System.Type type)
        {
            var typeString = type.ToString();
            // Matching compares the type's full name as a string, so only this exact type matches;
            // a subclass has a different name and gets null.
            if (typeString == "Microsoft.Data.Sqlite.SqliteConnection")
            {
                return [new ComWrappers.ComInterfaceEntry
                    {
                        IID = ABI.System.IDisposableMethods.IID,
                        Vtable = ABI.System.IDisposableMethods.AbiToProjectionVftablePtr
                    }];
            }
            return null;
        }

        private static string LookupRuntimeClassName(System.Type type)
        {
            var typeString = type.ToString();
            if (typeString == "Microsoft.Data.Sqlite.SqliteConnection")
            {
                return "Windows.Foundation.IClosable";
            }
            return null;
        }
    }
}
