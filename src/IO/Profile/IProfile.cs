namespace CysaTor.IO.Profile {
	/// <summary>
	/// A store of string values by key.
	/// </summary>
	public interface IProfile {
		string GetValue(string key);

		void SetValue(string key, string value);
	}
}
