using System;
using System.Collections.Generic;
using System.Linq;

namespace was.droidtransfer.features.photos.data;

/// <summary>
/// Defines a list of strings
/// </summary>
internal class StringList
{
    #region Constructor and destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="StringList" /> class
    /// </summary>
    /// <param name="items">Items of the list</param>
    public StringList(IEnumerable<string> items = null)
    {
        // A null argument becomes an empty array, so Items is never null and HasItems can be read
        // without a null check. The given sequence is kept as is and not copied, so a lazy or
        // mutable source is re-read on each use.
        this.Items = items ?? Array.Empty<string>();
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Gets the items of the list
    /// </summary>
    public IEnumerable<string> Items { get; }

    /// <summary>
    /// Gets a value indicating whether this instance has any item
    /// </summary>
    public bool HasItems => this.Items.Any();

    #endregion
}
