/// <summary>
/// Pairs an entry point number with a data array; Set replaces both, and the constructor calls it.
/// </summary>
public class EntryContext
{
	public EntryContext(int entryPoint, object[] data)
	{
		Set(entryPoint, data);
	}
	
	public int EntryPoint { get; private set; }
	
	public object[] EntryData { get; private set; }
	
	public void Set(int entryPoint, object[] data)
	{
		EntryPoint = entryPoint;
		EntryData = data;
	}
}
