using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord
{
	/// <summary>
	/// A sprite: a region of a texture (a page of the sprite atlas or a whole texture of its own).
	/// Source rectangles given to Draw are in the sprite's own pixels, (0, 0) being its top left.
	/// </summary>
	public class Entry
	{
		private readonly Texture2D texture;

		private readonly Rectangle region;

		private readonly string name;

		private readonly bool ownsTexture;

		/// <summary>
		/// region is the sprite's place in the texture; frame (its rectangle in the image it was
		/// packed from) and scale come with atlas records and are not needed to draw it. When
		/// ownsTexture is set, Dispose releases the texture.
		/// </summary>
		public Entry(Texture2D texture, Rectangle region, Rectangle frame, string name, bool ownsTexture, float scale)
		{
			this.texture = texture;
			this.region = region;
			this.name = name;
			this.ownsTexture = ownsTexture;
		}

		/// <summary>
		/// The whole texture as one sprite.
		/// </summary>
		public Entry(Texture2D texture, bool ownsTexture) : this(texture, texture.Bounds, texture.Bounds, "", ownsTexture, 1f)
		{
		}

		public Texture2D GetTexture()
		{
			return texture;
		}

		public string GetName()
		{
			return name;
		}

		public int GetWidth()
		{
			return region.Width;
		}

		public int GetHeight()
		{
			return region.Height;
		}

		/// <summary>
		/// Where the region starts in the texture, in texture coordinates (0 to 1).
		/// </summary>
		public Vector2 GetTextureOffset()
		{
			return new Vector2((float)region.X / texture.Width, (float)region.Y / texture.Height);
		}

		/// <summary>
		/// The region's size in texture coordinates.
		/// </summary>
		public Vector2 GetTextureSize()
		{
			return new Vector2((float)region.Width / texture.Width, (float)region.Height / texture.Height);
		}

		/// <summary>
		/// Where the region ends in the texture, in texture coordinates.
		/// </summary>
		public Vector2 GetTextureMax()
		{
			return GetTextureOffset() + GetTextureSize();
		}

		public void Draw(SpriteBatch batch, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float depth)
		{
			batch.Draw(texture, position, ToTexture(source), color, rotation, origin, scale, effects, depth);
		}

		public void Draw(SpriteBatch batch, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float depth)
		{
			batch.Draw(texture, position, ToTexture(source), color, rotation, origin, scale, effects, depth);
		}

		/// <summary>
		/// The destination rectangle sets the drawn size; scale stretches it further.
		/// </summary>
		public void Draw(SpriteBatch batch, Rectangle destination, Rectangle? source, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float depth)
		{
			destination.Width = (int)(destination.Width * scale.X);
			destination.Height = (int)(destination.Height * scale.Y);
			batch.Draw(texture, destination, ToTexture(source), color, rotation, origin, effects, depth);
		}

		/// <summary>
		/// Releases the texture if this sprite owns it (a texture made for it alone).
		/// </summary>
		public void Dispose()
		{
			if (ownsTexture)
			{
				texture.Dispose();
			}
		}

		private Rectangle ToTexture(Rectangle? source)
		{
			if (!source.HasValue)
			{
				return region;
			}
			Rectangle r = source.Value;
			return new Rectangle(region.X + r.X, region.Y + r.Y, r.Width, r.Height);
		}
	}
}
