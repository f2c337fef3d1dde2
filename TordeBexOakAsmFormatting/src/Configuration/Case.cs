/*
 * Declares two letter-case choices, Upper and Lower.
 */
namespace TordeBex.OakAsm.Formatting.Configuration;

public enum Case
{
    Upper,
    Lower
}
