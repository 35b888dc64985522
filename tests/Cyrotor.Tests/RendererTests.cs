using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	public class RendererTests
	{
		/// <summary>
		/// An icon written into an instanced block grows, under the block's scale animator, from 0 to
		/// the world scale it was written with.
		/// </summary>
		[Fact]
		public void IconOfABlockGrowsToItsWorldScale()
		{
			InstanciedMeshHolders holders = new InstanciedMeshHolders();
			// The same pixels per instance is given to the mesh, to the block and to the line
			// limit, so all three agree on one instance layout.
			int pixels = InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance;
			Mesh quad = new Mesh();
			quad.name = "Icon";
			int meshIndex = holders.AddSmallMesh(new InstanciedMeshHolders.MeshAndSubMeshIndex(quad, 0), pixels, Matrix4x4.identity, null, holders.MaxPerBigLineInstance(pixels));
			InstanciedMeshBlock block = holders.GetOrCreateInstanciedMeshBlock(0, (ulong)PrimitiveLayerMask.Icons, pixels);
			InstanciedMeshHelpers.AddIconInstance(holders, block, new Vector3(10f, 1f, 20f), Vector2.right, new Vector2(0.25f, 0.5f), 2f, 0.0625f, meshIndex);
			block.CloseAndBuildPerTypeIndice();

			// The animation starts at time 100 with a length of 1. Half a unit later the scale is
			// about half.
			block.SetAnimator(new InstanciedMeshBlockAnimatorScale(1f, false, false), 100f, false);
			Assert.False(block.Animate(100.5f));
			// The world scale is read back as a 16-bit value from the r and g bytes of color 2.
			// Scale 2 ends as 512, 256 per unit, so halfway is about 256.
			int halfWay = block.MeshColors[2].r + (block.MeshColors[2].g << 8);
			Assert.InRange(halfWay, 250, 260);

			Assert.False(block.Animate(102f));
			Assert.Equal(512, block.MeshColors[2].r + (block.MeshColors[2].g << 8));
		}
	}
}
