/*
 * Defines sparse error codes: -1, a low run from 0 to 4, and groups in the tens from 20 up to 129.
 * Because the values are sparse, a cast int may fall between named members, and Enum.IsDefined
 * tells named values apart.
 */
namespace Codes
{
  public enum ErrorCode
  {
    MinusOne = -1,
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option20 = 20,
    Option21 = 21,
    Option22 = 22,
    Option23 = 23,
    Option40 = 40,
    Option50 = 50,
    Option51 = 51,
    Option60 = 60,
    Option61 = 61,
    Option70 = 70,
    Option71 = 71,
    Option80 = 80,
    Option81 = 81,
    Option90 = 90,
    Option91 = 91,
    Option100 = 100,
    Option101 = 101,
    Option110 = 110,
    Option120 = 120,
    Option121 = 121,
    Option129 = 129
  }
}
