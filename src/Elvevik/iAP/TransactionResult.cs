namespace Elvevik.iAP
{
	/// <summary>
	/// Successful is listed first, so an unset TransactionResult holds Successful by default.
	/// </summary>
	public enum TransactionResult
	{
		Successful,
		Failed,
		Cancelled
	}
}
