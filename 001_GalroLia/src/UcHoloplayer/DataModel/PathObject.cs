/*
 * Pairs a type string with a name; the constructor takes type first.
 */
namespace UcHoloplayer.DataModel
{
	public class PathObject
	{
		   public string name;
		   public string type;
		   public PathObject(string type, string name)
		   {
			  this.name = name;
			  this.type = type;
		   }
	}
}
