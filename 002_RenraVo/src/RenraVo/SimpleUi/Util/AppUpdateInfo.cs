/*
 * Describes update data under an id, listing the latest version entries, each tied to a package,
 * platform and update link.
 */
using System.Collections.Generic;


namespace RenraVo.SimpleUi.Util
{
	public class AppUpdateInfo
	{
		public string id;

		public List<Details> latestVersions;

		public class Details
		{
			public string appIdentifierPackage;
			public string platform;
			public string version;


			public string winMacBuild;
			public string updateUrl;
		}

	}
}
