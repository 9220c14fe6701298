namespace MisaFen
{
	/// <summary>
	/// Single key-value entry of a dictionary.
	/// </summary>
	public class LORNETIADictionaryEntry
	{
		/// <summary>
		/// GetErrorID compares key with ERROR_ID and ERROR_MSG and parses value as an integer.
		/// </summary>
		public string key;
		public string value;
	}
}
