/*
 * Declares an empty class with no members or behaviour.
 */
namespace Rendering {
    public class MarkerBase {
    }
}
