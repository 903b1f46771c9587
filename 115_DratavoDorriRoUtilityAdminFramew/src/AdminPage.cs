using System;

namespace Dratavo.DorriRo.Utility.Admin.Framework;

/// <summary>
/// One page of a pages module: its navigation title, view type and help topic.
/// </summary>
public class AdminPage
{
    public string Title { get; set; }

    public Type PageType { get; set; }

    public string HelpId { get; set; }

    /// <summary>
    /// The view's type name: the region registers the view under it, and navigation and the
    /// navigation buttons look the page up by it.
    /// </summary>
    public string Name => PageType?.Name;
}
