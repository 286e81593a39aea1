using was.android.connect.common.contact;

namespace was.droidtransfer.features.contacts.io.events;

/// <summary>
/// Handlers get the sender and the request data in ContactsRequestEventArgs.
/// </summary>
public delegate void ContactsRequestEventHandler(object sender, ContactsRequestEventArgs e);
