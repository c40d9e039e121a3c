namespace ralmeVio.Log
{
    /// <summary>What kind of change an action log entry records.</summary>
    public enum ActionType
    {
        Insert,
        Create,
        Update,
        Updated,
        Modified,
        Delete,
        ACTION_TYPE_SELECT,
        EventHandler
    }
}
