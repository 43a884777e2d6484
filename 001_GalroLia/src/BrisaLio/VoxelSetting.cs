/*
 * Value type grouping three voxel parameters for reconstruction.
 */
namespace BrisaLio {
	public struct VoxelSetting {
		
		public int maxNrOfVoxel { get; set; }
		public int samplePerVoxel { get; set; }
		public float voxelSize { get; set; }
	}
}
