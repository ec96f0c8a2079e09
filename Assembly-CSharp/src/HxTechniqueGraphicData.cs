using UnityEngine;

/// <summary>
/// The graphic configuration of the "Default" technique, a component of its object: the instanced-mesh
/// pool that the patch renderers fill (with the blocks' shared sort buffers), and the table from the terrain ids written in the world's
/// geometry (vertex colours) to the terrain mapping ids. The generator writes the index of the terrain in
/// the world's terrain table, so the table starts as the identity.
/// </summary>
public partial class HxTechniqueGraphicData : MonoBehaviour
{
	public byte[] TerrainIdInGeometryToTerrainMappingId;

	private InstanciedMeshHolders instanciedMeshHolders;

	public InstanciedMeshHolders InstanciedMeshHolders
	{
		get
		{
			if (this.instanciedMeshHolders == null)
			{
				InstanciedMeshBlock.PrepareInstanciedMeshBlockMemoryIFN();
				this.instanciedMeshHolders = new InstanciedMeshHolders();
			}

			return this.instanciedMeshHolders;
		}
	}

	protected virtual void Awake()
	{
		if (this.TerrainIdInGeometryToTerrainMappingId == null)
		{
			this.TerrainIdInGeometryToTerrainMappingId = new byte[256];
			for (int index = 0; index < this.TerrainIdInGeometryToTerrainMappingId.Length; index++)
			{
				this.TerrainIdInGeometryToTerrainMappingId[index] = (byte)index;
			}
		}
	}
}
