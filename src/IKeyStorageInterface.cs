/// <summary>
/// Key-value store the quest manager saves progress to; the game hands in an implementation.
/// </summary>
public interface IKeyStorageInterface
{
	string GetString(string key, string defaultValue);
	void SetString(string key, string value);
	void DeleteKey(string key);
}
