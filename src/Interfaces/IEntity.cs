namespace ClassTracker.Interfaces
{
    /// <summary>
    /// A stored row with an auto-incremented key; 0 means not saved yet.
    /// </summary>
    public interface IEntity
    {
        int Id { get; set; }
    }
}
