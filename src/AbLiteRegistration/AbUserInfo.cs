using System.Collections.Generic;

namespace AbLiteRegistration
{
	/// <summary>
	/// Provides information regarding the user
	/// </summary>
	public class AbUserInfo
	{
		/// <summary>
		/// User ID
		/// </summary>
		public string abid;
		/// <summary>
		/// The Email
		/// </summary>
		public string email = string.Empty;
		/// <summary>
		/// First / Real Name
		/// </summary>
		public string firstName = string.Empty;
		/// <summary>
		/// Last / Real Name
		/// </summary>
		public string lastName = string.Empty;
		/// <summary>
		/// Dictionary where keys are strings paired to string values 
		/// </summary>
		public Dictionary<string,string> entries = new Dictionary<string, string>();
	}
}
