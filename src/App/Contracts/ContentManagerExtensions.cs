/*
 * Builds a ContentReader by calling ContentManager's non-public GetContentReaderFromXnb method
 * through reflection, looked up once into a static field.
 */
using Microsoft.Xna.Framework.Content;
using System;
using System.IO;
using System.Reflection;

namespace App.Contracts
{
	public static class ContentManagerExtensions
	{
		private static MethodInfo getContentReaderMethod = typeof(ContentManager).GetMethod("GetContentReaderFromXnb", BindingFlags.Instance | BindingFlags.NonPublic);

		public static ContentReader CreateContentReader(this ContentManager contentManager, string assetName, Stream stream, BinaryReader reader, Action<IDisposable> recordDisposableObject)
		{
			// Consumes four bytes from the stream's current position: the first three are skipped
			// and the fourth is passed on as the platform character.
			stream.ReadByte();
			stream.ReadByte();
			stream.ReadByte();
			int platform = stream.ReadByte();
			object[] parameters = new object[]
			{
				assetName,
				stream,
				reader,
				(char)platform,
				recordDisposableObject
			};
			return (ContentReader)getContentReaderMethod.Invoke(contentManager, parameters);
		}
	}
}
