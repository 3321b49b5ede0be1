namespace ixrinia.Utilities;

//An interface to provide a convenient way to move an element in a collection from one index
//to another.
public interface IMove
{
    /// <summary>
    /// Indexes refer to positions before the move.
    /// </summary>
    void Move(int oldIndex, int newIndex);
}
