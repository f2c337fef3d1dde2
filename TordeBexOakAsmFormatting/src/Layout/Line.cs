/*
 * Base type for output lines. Each line keeps its owning Layout for shared settings and may carry
 * a source Location, which Layout prints as an address.
 */
namespace TordeBex.OakAsm.Formatting.Layout;

public abstract class Line
{
    protected Layout Layout { get; }

    public Location? Location { get; set; }

    internal abstract void Write(TextWriter writer);

    private protected Line(Layout layout)
    {
        Layout = layout;
    }
}
