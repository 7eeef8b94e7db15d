namespace QuateFen.Helper
{
    /// <summary>What GroupRules.AddOrRevive did with a typed group name.</summary>
    public enum GroupAddOutcome { Empty, Duplicate, SaveFailed, Revived, Added }

    /// <summary>What GroupRules.Rename did with a group.</summary>
    public enum GroupRenameOutcome { Empty, SystemGroup, Duplicate, DeletedName, SaveFailed, Ok, Unchanged }
}
