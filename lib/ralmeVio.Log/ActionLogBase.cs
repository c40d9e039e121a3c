using System;
using System.Collections.Generic;
using System.Linq;
using ralmeVio.DataCore;

namespace ralmeVio.Log.DAO
{
    /// <summary>
    /// Base of the audited entities. A setter records the pending change of one field
    /// (AddActionLog) and confirms it once the field holds the new value (CommitActionLog); Save
    /// ties the confirmed entries to the row's id (SetObjectId) and stores them
    /// (AddLogsToCurrentTransaction).
    /// </summary>
    [Serializable]
    public abstract class ActionLogBase
    {
        [NonSerialized]
        private List<ActionLog> pending;

        [NonSerialized]
        private List<ActionLog> confirmed;

        protected void AddActionLog(string propertyName, object oldValue, object newValue, ActionType actionType = ActionType.Update)
        {
            if (pending == null) pending = new List<ActionLog>();
            pending.RemoveAll(entry => entry.Field == propertyName);
            pending.Add(new ActionLog
            {
                EntityType = this.GetType().FullName,
                Field = propertyName,
                OldValue = oldValue == null ? null : oldValue.ToString(),
                NewValue = newValue == null ? null : newValue.ToString(),
                ActionType = actionType
            });
        }

        protected void CommitActionLog(string propertyName)
        {
            ActionLog entry = pending == null ? null : pending.FirstOrDefault(e => e.Field == propertyName);
            if (entry == null) return;
            pending.Remove(entry);
            entry.Time = DateTime.Now;
            if (confirmed == null) confirmed = new List<ActionLog>();
            confirmed.Add(entry);
        }

        protected void SetObjectId(object id)
        {
            if (confirmed == null) return;
            foreach (ActionLog entry in confirmed)
                entry.ObjectId = id == null ? null : id.ToString();
        }

        /// <summary>Stores the confirmed entries and starts a new set.</summary>
        protected void AddLogsToCurrentTransaction()
        {
            if (confirmed == null || confirmed.Count == 0) return;
            foreach (ActionLog entry in confirmed)
                Factory<LogDataContext>.Insert(entry);
            Factory<LogDataContext>.SubmitChanges();
            confirmed = null;
        }
    }
}
