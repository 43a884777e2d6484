/*
 * Response wrapper with status, code and a CompanyUsageData payload, plus public message and error
 * fields.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
namespace UcHoloplayer.DataModel {

	[Serializable]
    public class CompanyUsageResponse  {
		public CompanyUsageResponse()
		{
		}
        public string status
        {
            get;
            set;
        }

		public CompanyUsageData data {
			get;
			set;
		}

        public string code
        {
            get;
            set;
        }
		public string message;
		public string error;
		public string error_v2;
    }
}
