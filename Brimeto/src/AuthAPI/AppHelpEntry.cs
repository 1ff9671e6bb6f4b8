/*
 * A help-menu entry; clicking its menu item runs Action when it is set.
 */
using System;

namespace Brimeto.AuthAPI
{
    public class AppHelpEntry
    {
        public string Title { get; set; }
        public string ToolTip { get; set; }
        public Action Action { get; set; }
    }
}
