/*
 * Holds a sequence of strings and uses an empty array in place of null, so Items and HasItems
 * never see null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace was.droidtransfer.features.music.data;

internal class StringSequenceHolder
{
    private readonly IEnumerable<string> choice;

    public IEnumerable<string> Items => choice;

    /// <summary>
    /// Any() enumerates the sequence again on each read, so a lazy query is run again each time.
    /// </summary>
    public bool HasItems => Items.Any();

    public StringSequenceHolder(IEnumerable<string>? choice = null)
    {
        this.choice = choice ?? Array.Empty<string>();
    }
}
