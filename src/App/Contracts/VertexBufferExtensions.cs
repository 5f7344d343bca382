/*
 * Binds one or two vertex buffers to a GraphicsDevice through static arrays reused on every call,
 * so nothing is allocated per call. The arrays are shared by all callers without any locking and
 * keep the last bindings after each call returns.
 */
using Microsoft.Xna.Framework.Graphics;

namespace App.Contracts
{
	public static class VertexBufferExtensions
	{
		private static VertexBufferBinding[] _bindings2 = new VertexBufferBinding[2];

		private static VertexBufferBinding[] _bindings1 = new VertexBufferBinding[1];

		public static void SetTwoVertexBuffers(this GraphicsDevice device, VertexBufferBinding firstBinding, VertexBufferBinding secondBinding)
		{
			VertexBufferExtensions._bindings2[0] = firstBinding;
			VertexBufferExtensions._bindings2[1] = secondBinding;
			device.SetVertexBuffers(VertexBufferExtensions._bindings2);
		}

		public static void SetOneVertexBuffer(this GraphicsDevice device, VertexBufferBinding binding)
		{
			VertexBufferExtensions._bindings1[0] = binding;
			device.SetVertexBuffers(VertexBufferExtensions._bindings1);
		}
	}
}
