/*
 * Extends IHasLocation with a 16-bit Length for nodes that also carry a size.
 */
namespace TordeBex.OakAsm.Ast;

internal interface IIncreasesLocation : IHasLocation
{
    ushort Length { get; }
}
