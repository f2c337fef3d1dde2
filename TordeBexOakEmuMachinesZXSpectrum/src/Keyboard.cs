/*
 * Holds the currently held keys as one Keys flag value: Press sets bits, Depress clears them, and
 * all keys start released.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum;

public sealed class Keyboard
{
    internal Keyboard()
    {
        DepressAll();
    }

    public Keys Pressed { get; set; }

    public void Press(Keys keys)
    {
        Pressed |= keys;
    }

    public void Depress(Keys keys)
    {
        Pressed &= ~keys;
    }

    public void DepressAll()
    {
        Pressed = Keys.None;
    }
}
