/*
 * Estimates a container's storage size by walking every element and charging a fixed 500000 bytes
 * per slice source of each MarkerV3.
 */
using System.Linq;
using UcHoloplayer.DataModel;
using UnityEngine;

namespace UcHoloplayer.Controller {
    public static class HoloHdStorageSizeEstimator {
        private const long BYTE_SIZE_OF_ONE_SLICE = 500000; // 500 KB
        
        public static long estimateProjectSizeInBytes(this SlideContainer self) {
            long totalSize = 0;
            // Only the first slice pack is counted, plus the last when there are more than one;
            // middle packs are skipped. Example: packs with 3 and 2 sources give (3+2)×500000 =
            // 2,500,000.
            VisitorSlideContainerWalker.visit(self, elem => {
                if (elem is MarkerV3) {
                    // get size for active
                    if (((MarkerV3)elem).slices.isNullOrEmpty()) return true;
                    totalSize += calcSizeFor(((MarkerV3)elem).slices.First() );
                    
                    if( ((MarkerV3)elem).slices.Count > 1) {
                        //get size for non-active as well
                        totalSize += calcSizeFor(((MarkerV3)elem).slices.Last() );
                    }
                }

                return true;
            }, true);
            
            return totalSize;
        }

        private static long calcSizeFor(SlicePack p) {
            return p.sources.Count * BYTE_SIZE_OF_ONE_SLICE;
        }
    }
}
