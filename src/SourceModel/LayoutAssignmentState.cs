namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Where a container or a panel of a unified task's layout stands in its assignment. Saved by name.
    /// </summary>
    public enum LayoutAssignmentState
    {
        /// <summary>Not in any container.</summary>
        Unassigned,
        /// <summary>Placed in a container.</summary>
        Assigned,
        /// <summary>A container that can take panels.</summary>
        Available,
        /// <summary>A container the user assigned a panel to.</summary>
        ExplicitlyAssigned,
        /// <summary>A container the user assigned a panel to whose device is absent.</summary>
        ExplicitlyAssignedAbsent,
        /// <summary>A container the user assigned a panel to whose remote server is unavailable.</summary>
        ExplicitlyAssignedRemoteUnavailable,
        /// <summary>A panel whose device is missing.</summary>
        Missing,
        /// <summary>A container still to be created for the panel assigned to it.</summary>
        CreateNew,
        /// <summary>A demonstration panel, replaced once a real panel joins its container.</summary>
        Demo,
        /// <summary>Not known.</summary>
        Unknown
    }
}
