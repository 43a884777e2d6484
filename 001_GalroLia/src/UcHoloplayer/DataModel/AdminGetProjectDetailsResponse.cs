/*
 * Holds a response status string and its AdminProjectDetails data payload.
 */
namespace UcHoloplayer.DataModel
{
	public class AdminGetProjectDetailsResponse
	{
		public AdminGetProjectDetailsResponse()
		{
		}

		public AdminProjectDetails data {get;set;}

		public string status{get;set;}
	}

}
