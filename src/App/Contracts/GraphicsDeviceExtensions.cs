/*
 * Draw helpers that accept only triangle lists and throw a plain Exception for any other primitive
 * type. Both forward baseVertex and startIndex and pass zero for the minimum vertex index and the
 * vertex count. The instanced helper also forwards the instance count.
 */
using Microsoft.Xna.Framework.Graphics;
using System;

namespace App.Contracts
{
	public static class GraphicsDeviceExtensions
	{
		public static void DrawIndexed(this GraphicsDevice device, PrimitiveType primitiveType, int baseVertex, int startIndex, int primitiveCount)
		{
			if (primitiveType == PrimitiveType.TriangleList)
			{
				device.DrawIndexedPrimitives(PrimitiveType.TriangleList, baseVertex, 0, 0, startIndex, primitiveCount);
				return;
			}
			throw new Exception("Update");
		}

		public static void DrawInstanced(this GraphicsDevice device, PrimitiveType primitiveType, int baseVertex, int startIndex, int primitiveCount, int instanceCount)
		{
			if (primitiveType == PrimitiveType.TriangleList)
			{
				device.DrawInstancedPrimitives(PrimitiveType.TriangleList, baseVertex, 0, 0, startIndex, primitiveCount, instanceCount);
				return;
			}
			throw new Exception("Update");
		}
	}
}
