namespace was.std.android.contacts.data
{
    // The location and cell labels TelDefinition and EmailDefinition print in ToString. Their
    // resource is absent, so each holds the plain words of its name.
    internal static class L_Home { internal const string FSO_Home = "Home"; }
    internal static class L_Work { internal const string FSO_Work = "Work"; }
    internal static class L_Car { internal const string FSO_Car = "Car"; }
    internal static class M_Cell { internal const string FSO_Cell = "Cell"; }
}
