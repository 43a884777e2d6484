/*
 * A list of SlideSummary that answers id lookups through a dictionary keyed by sId.
 */
using System.Collections.Generic;

namespace UcHoloplayer.DataModel
{
	public class SlideNodesSummary:List<SlideSummary>
	{
		Dictionary<long,SlideSummary> lookupTable = null;
		public SlideNodesSummary ()
		{
		}

		/// <summary>
		/// Built once, on the first lookup; items added to the list afterwards are not in it, and a
		/// duplicate sId makes Add throw.
		/// </summary>
		private Dictionary<long,SlideSummary> getLookupTable(){
			if (lookupTable == null){
				lookupTable = new Dictionary<long,SlideSummary> ();
				foreach (SlideSummary summary in this) {
					lookupTable.Add (summary.sId,summary);
				}
			}
			return lookupTable;
		}
		public bool ContainsSlideWithId(long id){
			return getLookupTable().ContainsKey (id);
		}
	}

}
