/*
 * Marks an AST node that has a Location, which internal code can set.
 */
using JetBrains.Annotations;

namespace TordeBex.OakAsm.Ast;

internal interface IHasLocation
{
    Location Location { get; }

    [PublicAPI]
    internal void SetLocation(Location location);
}
