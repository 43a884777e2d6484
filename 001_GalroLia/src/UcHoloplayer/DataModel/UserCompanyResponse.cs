/*
 * Response wrapper carrying a status, a code and an array of UserCompany entries.
 */
using System;

namespace UcHoloplayer.DataModel
{
	[Serializable]
	public class UserCompanyResponse
	{
		public UserCompanyResponse ()
		{
		}

		public string status {
			get;
			set;
		}

		public UserCompany[] data {
			get;
			set;
		}

		public string code {
			get;
			set;
		}

	}
}
