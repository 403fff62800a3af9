/// <summary>
/// Marks state logic that provides data to the states below it.
/// </summary>
public interface IHSMStateDataContext
{
}
