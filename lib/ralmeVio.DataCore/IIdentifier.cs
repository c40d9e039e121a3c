namespace ralmeVio.DataCore
{
    /// <summary>Marks an entity whose primary key is of type TKey.</summary>
    public interface IIdentifier<TKey>
    {
    }
}
