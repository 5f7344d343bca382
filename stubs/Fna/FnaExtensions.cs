// Stand-in for the FNA-only "EXT" members the game calls, handed on to MonoGame and SDL.
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
	public static class FnaExtensions
	{
		extension(GameWindow window)
		{
			public bool IsBorderlessEXT
			{
				get => window.IsBorderless;
				set => window.IsBorderless = value;
			}
		}

		extension(Texture2D texture)
		{
			public unsafe void SetDataPointerEXT(int level, Rectangle? rect, IntPtr data, int dataLength)
			{
				var bytes = new byte[dataLength];
				new Span<byte>((void*)data, dataLength).CopyTo(bytes);
				texture.SetData(level, rect, bytes, 0, dataLength);
			}
		}

		extension(Keyboard)
		{
			// The key that the current layout places where a US keyboard has the given letter key.
			public static Keys GetKeyFromScancodeEXT(Keys key)
			{
				if (key < Keys.A || key > Keys.Z)
					return key;
				var code = SDL2.SDL.SDL_GetKeyFromScancode(SDL2.SDL.SDL_Scancode.SDL_SCANCODE_A + (key - Keys.A));
				if (code >= SDL2.SDL.SDL_Keycode.SDLK_a && code <= SDL2.SDL.SDL_Keycode.SDLK_z)
					return Keys.A + (code - SDL2.SDL.SDL_Keycode.SDLK_a);
				return key;
			}
		}
	}
}
