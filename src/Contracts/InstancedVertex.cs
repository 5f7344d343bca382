/*
 * Per-copy data fed to the instance stream in InstanceBatch: a world matrix, a tint and an alpha.
 * The declaration packs the matrix as four Vector4 rows in blend-weight slots 0 to 3. The tint
 * goes in colour slot 1 and the alpha as a single float in colour slot 2, giving an 84-byte
 * stride.
 */
using System;
using System.Linq;
using Protocols;
using App.Contracts;

namespace Contracts
{
    public struct InstancedVertex : Microsoft.Xna.Framework.Graphics.IVertexType
    {
        /// <summary>
        /// Field order must keep matching the declaration offsets: 64 bytes of matrix, then 16
        /// bytes of tint at 64, then the float at 80.
        /// </summary>
        public Microsoft.Xna.Framework.Matrix World;
        public Microsoft.Xna.Framework.Vector4 Tint;
        public float Alpha;

        public InstancedVertex(Microsoft.Xna.Framework.Matrix world, Microsoft.Xna.Framework.Vector4 tint, float alpha)
        {
            this.World = world;
            this.Tint = tint;
            this.Alpha = alpha;
        }

        Microsoft.Xna.Framework.Graphics.VertexDeclaration Microsoft.Xna.Framework.Graphics.IVertexType.VertexDeclaration
        {
            get
            {
                return Declaration;
            }
        }

        /// <summary>
        /// Matrix rows sit at 16-byte steps (0, 16, 32, 48). A shader reading this stream must use
        /// the same usages and usage indices.
        /// </summary>
        private static Microsoft.Xna.Framework.Graphics.VertexDeclaration Declaration = new Microsoft.Xna.Framework.Graphics.VertexDeclaration(new Microsoft.Xna.Framework.Graphics.VertexElement[]
        {
            new Microsoft.Xna.Framework.Graphics.VertexElement(0, Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector4, Microsoft.Xna.Framework.Graphics.VertexElementUsage.BlendWeight, 0),
            new Microsoft.Xna.Framework.Graphics.VertexElement(16, Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector4, Microsoft.Xna.Framework.Graphics.VertexElementUsage.BlendWeight, 1),
            new Microsoft.Xna.Framework.Graphics.VertexElement(32, Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector4, Microsoft.Xna.Framework.Graphics.VertexElementUsage.BlendWeight, 2),
            new Microsoft.Xna.Framework.Graphics.VertexElement(48, Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector4, Microsoft.Xna.Framework.Graphics.VertexElementUsage.BlendWeight, 3),
            new Microsoft.Xna.Framework.Graphics.VertexElement(64, Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector4, Microsoft.Xna.Framework.Graphics.VertexElementUsage.Color, 1),
            new Microsoft.Xna.Framework.Graphics.VertexElement(80, Microsoft.Xna.Framework.Graphics.VertexElementFormat.Single, Microsoft.Xna.Framework.Graphics.VertexElementUsage.Color, 2)
        });
    }
}
