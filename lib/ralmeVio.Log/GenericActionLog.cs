/*
 * Writes one ActionLog row straight away, outside any entity's pending and confirmed lists, and
 * records this class's own full type name as EntityType.
 */
using System;
using ralmeVio.DataCore;

namespace ralmeVio.Log.DAO
{
    /// <summary>Stores one action that no entity setter records, such as a deleted user.</summary>
    public class GenericActionLog
    {
        public void AddLog(string message, object oldValue, object newValue, ActionType actionType)
        {
            // The message goes into Field and both values go through ToString, with null kept as
            // null. Time is set here because no commit step runs.
            Factory<LogDataContext>.Insert(new ActionLog
            {
                EntityType = this.GetType().FullName,
                Field = message,
                OldValue = oldValue == null ? null : oldValue.ToString(),
                NewValue = newValue == null ? null : newValue.ToString(),
                ActionType = actionType,
                Time = DateTime.Now
            });
            Factory<LogDataContext>.SubmitChanges();
        }
    }
}
