/*
 * Walks the project data tree depth first and calls one visitor Func on each object. The order is
 * container, then slides, then each slide's marker and slice packs, floorplan, child slides and 3D
 * nodes. The Mergeable types have matching overloads. A false from the visitor stops descent below
 * that object, and the overall result is true only if every visited call returned true.
 */
using System;
using UcHoloplayer.DataModel;
using UnityEngine;

namespace UcHoloplayer.Controller
{
	public static class VisitorSlideContainerWalker
	{
		public static bool visit(this Project self, Func<object, bool> visitor)
		{
			// Visits the project object alone and does not descend into its container.
			return visitor(self);
		}

		[Obsolete("Use more specific methods like slideContainer.collectAllLoadedSlidesRecursively() if possible!")]
		public static bool visit(this SlideContainer self, Func<object, bool> visitor, bool warnIfVisitIsStopped = true)
		{
			// When the container's own visit returns false, none of its slides are visited.
			if (visitor(self))
			{	
				foreach (var item in self.slides)
				{
					if (!item.visit(visitor, warnIfVisitIsStopped))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public static bool visit(this SlideContainerMergeable self, Func<object, bool> visitor)
		{
			if (visitor(self))
			{	
				foreach (var item in self.slides)
				{
					if (!item.visit(visitor))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		
		public static bool visit(this Slide self, Func<object, bool> visitor, bool warnIfVisitIsStopped = true)
		{
			var completely = true;
			completely &= visitor(self);
			// Because &= does not short-circuit, the marker and floorplan are still visited after
			// the slide itself returned false. Only child slides and nodes are skipped.
			completely &= self.markerV3 == null || self.markerV3.visit(visitor);
			completely &= self.floorplanDetails == null || visitor(self.floorplanDetails);
			if (completely && self.hasLoadedSlideNodes())
			{
				foreach (var child in self.slideNodesV2)
				{
					// A false from any child slide ends the walk straight away.
					if (!child.visit(visitor)) { return false; }
				}
			}
			if (completely && !self.nodes.isNullOrEmpty())
			{
				foreach (var child in self.nodes)
				{
					if (!child.visit(visitor)) { return false; }
				}
			}
			if (warnIfVisitIsStopped)
			{
				
			}
			return completely;
		}
		
		public static bool visit(this SlideMergeable self, Func<object, bool> visitor, bool warnIfVisitIsStopped = true)
		{
			var completely = true;
			completely &= visitor(self);
			// Follows the same steps as the Slide overload, but reads slideNodes and needs no
			// loaded check.
			completely &= self.markerV3 == null || self.markerV3.visit(visitor);
			completely &= self.floorplanDetails == null || visitor(self.floorplanDetails);

			if (completely && !self.slideNodes.isNullOrEmpty())
			{
				foreach (var child in self.slideNodes)
				{
					if (!child.visit(visitor)) { return false; }
				}
			}

			if (completely && !self.nodes.isNullOrEmpty())
			{
				foreach (var child in self.nodes)
				{
					if (!child.visit(visitor)) { return false; }
				}
			}
			if (warnIfVisitIsStopped)
			{
				
			}
			return completely;
		}

		public static bool visit(this MarkerV3 self, Func<object, bool> visitor)
		{
			var completely = true;
			completely &= visitor(self);

			// A false on the marker itself skips its slices, and the first false from a slice
			// stops the loop.
			if (completely && !self.slices.isNullOrEmpty())
			{
				foreach (var child in self.slices)
				{
					completely &= visitor(child);
					if (completely == false)
					{
						return false;
					}
				}
			}
			
			return completely;			
		}


		public static bool visit(this Node self, Func<object, bool> visitor)
		{	
			var completely = true;
			completely &= visitor(self);

			// Nested 3D nodes are visited recursively, and the first false from any subtree is
			// returned at once.
			if (completely && !self.nodes.isNullOrEmpty())
			{
				foreach (Node child in self.nodes)
				{
					if (!child.visit(visitor))
					{
						return false;
					}
				}
			}
			
			return completely;		
		}
		
		public static bool visit(this NodeMergeable self, Func<object, bool> visitor)
		{	
			var completely = true;
			completely &= visitor(self);

			if (completely && !self.nodes.isNullOrEmpty())
			{
				foreach (var child in self.nodes)
				{
					if (!child.visit(visitor))
					{
						return false;
					}
				}
			}
			
			return completely;		
		}
	}
}
