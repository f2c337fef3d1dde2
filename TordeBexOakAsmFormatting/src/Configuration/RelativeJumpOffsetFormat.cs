/*
 * Offers two ways, Relative and Absolute, to write relative jump offsets.
 */
namespace TordeBex.OakAsm.Formatting.Configuration;

public enum RelativeJumpOffsetFormat
{
    Relative,
    Absolute
}
