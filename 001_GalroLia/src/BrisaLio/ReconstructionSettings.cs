/*
 * Value type bundling a VoxelSetting with further numeric reconstruction parameters; as a struct
 * it is copied on assignment.
 */
namespace BrisaLio {
	public struct ReconstructionSettings {
		public VoxelSetting voxelSetting { get; set; }
		
		public int nn_points { get; set; }
		public int samplePerNode { get; set; }
		public int depth { get; set; }
		public float scale { get; set; }
		
		public float radius { get; set; }
	}
}
