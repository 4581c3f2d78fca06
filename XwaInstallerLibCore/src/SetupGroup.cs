using System.Collections.Generic;

namespace XwaInstallerLibCore
{
    /// <summary>
    /// A group of components. A switch group shows its items as radio buttons. VisibilityKey
    /// names the item the group is nested under, or "hide" for a group that is never shown.
    /// </summary>
    public class SetupGroup
    {
        public string Name { get; set; }

        public string VisibilityKey { get; set; }

        public bool IsSwitch { get; set; }

        public List<SetupItem> Items { get; set; } = new List<SetupItem>();
    }
}
