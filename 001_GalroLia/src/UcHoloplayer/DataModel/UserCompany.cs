/*
 * Holds a user's company entry as id, name and role strings.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace UcHoloplayer.DataModel
{
	public class UserCompany
	{
		public UserCompany ()
		{
		}
		/// <summary>
		/// Role names that the role string can be compared against.
		/// </summary>
		public const string COMPANY_EXECUTIVE = "COMPANY_EXECUTIVE";
		public const string COMPANY_MANAGER = "COMPANY_MANAGER";
		public const string COMPANY_VIEWER = "COMPANY_VIEWER";
		public const string PROJECT_MANAGER = "PROJECT_MANAGER";

		public string id {
			get;
			set;
		}

		public string name {
			get;
			set;
		}

		public string role {
		 get;
		 set;
	}

	}
}
