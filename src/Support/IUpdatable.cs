/*
 * Declares an internal contract for types that expose a parameterless Update method.
 */
namespace Support
{
  internal interface IUpdatable
  {
    void Update();
  }
}
