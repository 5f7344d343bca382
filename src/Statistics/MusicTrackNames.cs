/*
 * An extension method on Binding that maps four of its values to music event names and returns
 * "INVALID" for any other value.
 */
using Contracts;

namespace Statistics
{
  public static class MusicTrackNames
  {
    public static string ToMusicName(this global::Contracts.Binding binding)
    {
      switch (binding)
      {
        case global::Contracts.Binding.Option1:
          return "MusicNormal";

        case global::Contracts.Binding.Option2:
          return "MusicFog";

        case global::Contracts.Binding.Option4:
          return "MusicNight";

        case global::Contracts.Binding.Option3:
          return "MusicRain";

        default:
          return "INVALID";
      }
    }
  }
}
