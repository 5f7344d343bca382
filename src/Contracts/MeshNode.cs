/*
 * Holds one mesh built by a MeshBuilder together with its transforms and bounding data, and
 * uploads it to GPU vertex and index buffers the first time either buffer is requested. The
 * constructor computes the bounds, width and depth once, from the builder's extents under the base
 * transform. There are two ways to draw. Draw and DrawTinted queue the node, or its parent when
 * permission flag Option128 is set, with the renderer. DrawPrimitives, DrawWithColor and
 * DrawWithMaterial hand the buffers straight to renderer draw calls. Dispose3 frees the buffers,
 * and the next getter call builds them again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Discord;
using Protocols;
using Support;

namespace Contracts
{
	public class MeshNode
	{
		/// <summary>
		/// Null until CreateBuffers runs; Dispose3 sets it back to null so GetVertexBuffer rebuilds
		/// it on next use.
		/// </summary>
		private VertexBuffer vertexBuffer;

		private IndexBuffer indexBuffer;

		/// <summary>
		/// Set only by CreateBuffers, as the index count divided by three, so it reads 0 until a
		/// buffer getter has run.
		/// </summary>
		private int primitiveCount;
		private int renderOrder;

		private Discord.MeshBuilder meshData;

		private Matrix worldMatrix;
		/// <summary>
		/// Starts as BaseTransform and is the matrix the direct draw calls multiply by the caller's
		/// transform.
		/// </summary>
		private Matrix combinedMatrix;
		/// <summary>
		/// Combined with the caller's transform in Draw and DrawTinted to form drawMatrix.
		/// </summary>
		public Matrix BaseTransform;
		/// <summary>
		/// Filled from localBounds by the first GetBounds call and kept afterwards.
		/// </summary>
		private BoundingBox? cachedBounds;
		private float depth;
		private float width;
		public float AlphaOffset;
		private Vector3 boundsMin;

		private Vector3 boundsMax;

		public bool CastsShadow;
		/// <summary>
		/// Draw and DrawTinted queue this node instead of the current one when Option128 is set;
		/// AttachTo assigns it.
		/// </summary>
		private MeshNode parent;

		public bool IsStatic;

		public bool IsSelectable;

		/// <summary>
		/// Holds the result of the last Draw or DrawTinted; Matrix is a struct, so the renderer
		/// receives a copy.
		/// </summary>
		private Matrix drawMatrix;

		/// <summary>
		/// Builder bounds under the world matrix, which is identity when the constructor computes
		/// them.
		/// </summary>
		private BoundingBox localBounds;

		/// <summary>
		/// The first call uploads both buffers through CreateBuffers.
		/// </summary>
		public VertexBuffer GetVertexBuffer()
		{
			if (this.vertexBuffer == null)
			{
				this.CreateBuffers();
			}
			return this.vertexBuffer;
		}

		private void SetVertexBuffer(VertexBuffer value)
		{
			this.vertexBuffer = value;
		}

		public IndexBuffer GetIndexBuffer()
		{
			if (this.indexBuffer == null)
			{
				this.CreateBuffers();
			}
			return this.indexBuffer;
		}

		private void SetIndexBuffer(IndexBuffer value)
		{
			this.indexBuffer = value;
		}

		public int GetPrimitiveCount()
		{
			return this.primitiveCount;
		}

		private void SetPrimitiveCount(int value)
		{
			this.primitiveCount = value;
		}

		public Matrix GetWorldMatrix()
		{
			return this.worldMatrix;
		}

		public void SetWorldMatrix(Matrix value)
		{
			this.worldMatrix = value;
		}

		public Matrix GetCombinedMatrix()
		{
			return this.combinedMatrix;
		}

		public void SetCombinedMatrix(Matrix value)
		{
			this.combinedMatrix = value;
		}

		public Vector3 GetBoundsMin()
		{
			return this.boundsMin;
		}

		private void SetBoundsMin(Vector3 value)
		{
			this.boundsMin = value;
		}

		public Vector3 GetBoundsMax()
		{
			return this.boundsMax;
		}

		private void SetBoundsMax(Vector3 value)
		{
			this.boundsMax = value;
		}

		public float GetDepth()
		{
			return this.depth;
		}

		private void SetDepth(float value)
		{
			this.depth = value;
		}

		public float GetWidth()
		{
			return this.width;
		}

		private void SetWidth(float value)
		{
			this.width = value;
		}

		public int GetRenderOrder()
		{
			return this.renderOrder;
		}

		internal void SetRenderOrder(int value)
		{
			this.renderOrder = value;
		}

		public MeshBuilder GetMeshData()
		{
			return this.meshData;
		}

		private void SetMeshData(MeshBuilder value) {
            this.meshData = value;
		}

		/// <summary>
		/// A null transform makes the base and combined matrices start as identity.
		/// </summary>
		public MeshNode(MeshBuilder meshBuilder, Matrix? transform = null) {
            this.AlphaOffset = 0f;
            if (transform.HasValue)
            {
                this.BaseTransform = transform.Value;
            }
            else
            {
                this.BaseTransform = Matrix.Identity;
            }
            this.SetWorldMatrix(Matrix.Identity);
            this.SetCombinedMatrix(this.BaseTransform);
            this.SetMeshData(meshBuilder);
            // localBounds uses the identity world matrix while the extents below use the base
            // transform, so the two boxes differ whenever a transform is passed.
            this.localBounds = this.GetMeshData().GetTransformedBounds(this.GetWorldMatrix());
            Vector3 min;
            Vector3 max;
            this.GetMeshData().GetExtents(this.GetCombinedMatrix(), out min, out max);
            this.SetBoundsMin(min);
            this.SetBoundsMax(max);
            // Depth is the Z span and width the X span of the extents; min (-1,0,-2) and max
            // (1,3,2) give depth 4 and width 2.
            this.SetDepth(this.GetBoundsMax().Z - this.GetBoundsMin().Z);
            this.SetWidth(this.GetBoundsMax().X - this.GetBoundsMin().X);
        }

		private void CreateBuffers()
		{
			// Integer division: 36 indices give 12 triangles.
			this.primitiveCount = this.GetMeshData().GetIndexCount() / 3;
			// The vertex count comes from the builder's vertex list, which is copied to an array
			// for the upload.
			this.vertexBuffer = new VertexBuffer(GameContext.GetCurrent().GetGraphicsDevice(), typeof(ColoredVertex), this.GetMeshData().GetVertices().Count, BufferUsage.WriteOnly);
			this.GetVertexBuffer().SetData<ColoredVertex>(this.GetMeshData().GetVertices().ToArray());
			// The true branch of UsesShortIndices uploads 16-bit indices and the other branch
			// uploads 32-bit indices, so the buffer type always follows the branch taken here.
			if (this.GetMeshData().UsesShortIndices())
			{
				this.indexBuffer = new IndexBuffer(GameContext.GetCurrent().GetGraphicsDevice(), IndexElementSize.SixteenBits, this.GetMeshData().GetIndexCount(), BufferUsage.None);
				this.GetIndexBuffer().SetData<short>(this.GetMeshData().GetShortIndices().ToArray());
				return;
			}
			this.indexBuffer = new IndexBuffer(GameContext.GetCurrent().GetGraphicsDevice(), IndexElementSize.ThirtyTwoBits, this.GetMeshData().GetIndexCount(), BufferUsage.None);
			this.GetIndexBuffer().SetData<int>(this.GetMeshData().GetIntIndices().ToArray());
		}

		/// <summary>
		/// Clones the builder, smooths the copy's normals by the given amount, and sets both base
		/// and combined matrix to the transform before recomputing extents under it; the world
		/// matrix, depth and width are taken from this node.
		/// </summary>
		public MeshNode CloneWithTransform(float smoothing, Matrix transform)
		{
			MeshNode clone = new MeshNode(this.GetMeshData().Clone(), null);
			clone.GetMeshData().SmoothNormals(smoothing);
			clone.BaseTransform = transform;
			clone.SetCombinedMatrix(transform);
			clone.SetWorldMatrix(this.GetWorldMatrix());
			Vector3 min;
			Vector3 max;
			clone.GetMeshData().GetExtents(transform, out min, out max);
			clone.SetBoundsMin(min);
			clone.SetBoundsMax(max);
			clone.SetDepth(this.GetBoundsMax().Z - this.GetBoundsMin().Z);
			clone.SetWidth(this.GetBoundsMax().X - this.GetBoundsMin().X);
			return clone;
		}

		public MeshNode CloneScaled(float smoothing)
		{
			// AttachTo passes the screen manager's scale here as the smoothing amount.
			return this.CloneWithTransform(smoothing, this.BaseTransform);
		}

		public void Draw(Matrix transform, BlueprintRenderer renderer, Permissions permissions) {
			RandomHelpers.MultiplyMatrices(ref this.BaseTransform, ref transform, out this.drawMatrix);
            // With Option128 set and a parent present, the parent is queued with this node's
            // matrix in place of this node.
            if ((permissions & Permissions.Option128) != 0 && this.GetParent() != null)
            {
                renderer.QueueObject(this.GetParent(), this.drawMatrix, permissions);
                return;
            }
            renderer.QueueObject(this, this.drawMatrix, permissions);
        }

		public void DrawTinted(Matrix transform, Vector4 color, BlueprintRenderer renderer, Permissions permissions) {
			RandomHelpers.MultiplyMatrices(ref this.BaseTransform, ref transform, out this.drawMatrix);
            if ((permissions & Permissions.Option128) != 0 && this.GetParent() != null)
            {
                renderer.QueueObjectWithColor(this.GetParent(), this.drawMatrix, color, permissions);
                return;
            }
            renderer.QueueObjectWithColor(this, this.drawMatrix, color, permissions);
        }

		/// <summary>
		/// With no argument, the parent becomes a new clone of this node smoothed by the current
		/// screen scale; each such call makes another clone.
		/// </summary>
		public void AttachTo(MeshNode parent = null) {
            if (parent == null)
            {
                float scale = GameContext.GetCurrent().GetScreenManager().Scale();
                this.SetParent(this.CloneScaled(scale));
                return;
            }
            this.SetParent(parent);
        }

		public void DrawPrimitives(Matrix transform, BlueprintRenderer renderer, Permissions permissions)
		{
			// Arguments are evaluated left to right, so GetVertexBuffer creates the buffers and
			// sets the primitive count before GetPrimitiveCount is read on a first draw.
			renderer.DrawIndexed(this.GetVertexBuffer(), this.GetIndexBuffer(), this.GetCombinedMatrix() * transform, PrimitiveType.TriangleList, 0, 0, this.GetPrimitiveCount(), permissions);
		}

		public void DrawWithColor(Matrix transform, BlueprintRenderer renderer, Vector4 color, Permissions permissions)
		{
			// Reads the buffer fields directly and does not create buffers; they must already
			// exist from an earlier getter call.
			renderer.DrawShadowed(this.vertexBuffer, this.indexBuffer, this.GetPrimitiveCount(), this.GetCombinedMatrix() * transform, color, permissions);
		}

		public void DrawWithMaterial(Matrix transform, Entry material, BlueprintRenderer renderer, Permissions permissions)
		{
			// Passes white as the tint color.
			renderer.DrawTexturedMesh(this.GetVertexBuffer(), this.GetIndexBuffer(), this.GetPrimitiveCount(), material, this.GetCombinedMatrix() * transform, Color.White.ToVector4(), permissions);
		}

		/// <summary>
		/// localBounds is assigned only in the constructor, so the cached box equals it.
		/// </summary>
		public BoundingBox GetBounds()
		{
			if (this.cachedBounds.HasValue)
			{
				return this.cachedBounds.Value;
			}
			this.cachedBounds = new BoundingBox?(this.GetLocalBounds());
			return this.cachedBounds.Value;
		}

		public MeshNode GetParent()
		{
			return this.parent;
		}

		public void SetParent(MeshNode value)
		{
			this.parent = value;
		}

		public BoundingBox GetLocalBounds()
		{
			return this.localBounds;
		}

		/// <summary>
		/// Releases the index buffer and then the vertex buffer and nulls both, so a second call
		/// does nothing and the next getter call uploads again.
		/// </summary>
		public void Dispose3()
		{
			if (this.indexBuffer != null)
			{
				this.indexBuffer.Dispose();
				this.indexBuffer = null;
			}
			if (this.vertexBuffer != null)
			{
				this.vertexBuffer.Dispose();
				this.vertexBuffer = null;
			}
		}
	}
}
