/*
 * Declares an empty internal class with no fields, methods or behaviour of its own.
 */
namespace Callbacks;

internal class EmitterRegistry
{

}
