/*
 * Describes how one device functionality maps to its content page type and whether it needs a
 * device backup first.
 */
using System;

namespace was.droidtransfer.features;

public class FeatureNavigationDictionaryEntry {
    public EDeviceFunctionality Feature {
        get;
        set;
    }

    public Type FeatureContentPageType {
        get;
        set;
    }

    public bool RequiresDeviceBackup {
        get;
        set;
    }
}
