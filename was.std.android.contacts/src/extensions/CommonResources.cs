namespace was.std.android.contacts.extensions
{
    // The labels VCardContentExtensions puts on the phone's contact records. Their resource is
    // absent, so each holds the plain words of its name.
    internal static class CommonResources
    {
        internal const string Label_Home = "Home";
        internal const string Label_Work = "Work";
        internal const string Label_Other = "Other";
        internal const string Label_Mobile = "Mobile";
        internal const string Label_Fax = "Fax";
        internal const string Label_WorkFax = "Work fax";
        internal const string Label_Pager = "Pager";
    }
}
