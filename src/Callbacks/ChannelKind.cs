/*
 * Defines byte-backed codes in two runs: 100 to 102, and 120 to 126.
 */
namespace Callbacks
{
  public enum ChannelKind : byte
  {
    Option0 = 100,
    Option1 = 101,
    Option2 = 102,
    Option3 = 120,
    Option4 = 121,
    Option5 = 122,
    Option6 = 123,
    Option7 = 124,
    Option8 = 125,
    Option9 = 126
  }
}
