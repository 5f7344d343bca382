// The tests reach the internal network codec (BufferedCompressionStream, ZStream) directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]
