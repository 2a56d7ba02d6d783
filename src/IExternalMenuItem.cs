/*
 * Describes a menu entry: icon, text, enabled state, click handler and a save flag.
 */
using System;

namespace CLRTools
{
    public interface IExternalMenuItem
    {
        Uri Icon { get; }

        String Text { get; }

        Boolean Enabled { get; }

        EventHandler Click { get; }

        Boolean SaveMenuItem { get; }
    }
}
