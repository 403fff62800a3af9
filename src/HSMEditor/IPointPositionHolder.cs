namespace HSMEditor
{
    /// <summary>
    /// Owner of connection points in the editor.
    /// </summary>
    public interface IPointPositionHolder
    {
    }
}
