/*
 * Declares a callback taking a kind byte, an int header, a byte buffer and a length.
 */
namespace Callbacks
{
  public delegate void ChunkWriter(byte kind, int header, byte[] data, int length);
}
