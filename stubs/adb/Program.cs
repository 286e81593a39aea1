// A plain stand-in for adb, the Android Debug Bridge: the outside program that talks to a phone
// over USB. was.std.adbwrapper's AndroidDebugWrapper runs it as Tools/adb.exe beside its own assembly. It reaches
// no USB device, so "devices" lists none attached (adb's header line, then the empty list); the
// server and port-forwarding commands (forward, reverse) succeed; any other command needs a device
// and fails as adb does when none is attached.

switch (args.FirstOrDefault())
{
    case "devices":
        Console.Out.Write("List of devices attached\r\n\r\n");
        return 0;
    case "start-server" or "kill-server" or "forward" or "reverse":
        return 0;
    default:
        Console.Error.WriteLine("error: no devices/emulators found");
        return 1;
}
