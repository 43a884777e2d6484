namespace UcHoloplayer.DataModel
{
	/// <summary>
	/// Admin view of a project, as the admin project route answers it.
	/// </summary>
	public class AdminProjectDetails
	{
		/// <summary>
		/// URL of the project's slides JSON (the slide container)
		/// </summary>
		public string fileUrl { get; set; }
	}
}
