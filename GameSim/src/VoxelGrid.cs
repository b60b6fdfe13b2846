/*
 * The island voxel grid's one shared measure: the edge of a cell, in metres.
 */
namespace GameSim;

/// <summary>A grade de voxels da ilha.</summary>
public static class VoxelGrid
{
    /// <summary>O lado da célula da ilha: 0.5 m, a mesma escala da ficha (FichaDeIlha.RaioM).</summary>
    public const float CellSize = 0.5f;
}
