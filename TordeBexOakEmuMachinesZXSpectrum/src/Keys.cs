using System.Diagnostics.CodeAnalysis;

namespace TordeBex.OakEmu.Machines.ZXSpectrum;

/// <summary>
/// An enumerated list of keys that can be pressed.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Intentional for clarity in references.")]
[Flags]
public enum Keys : long
{
    /// <summary>
    /// No key pressed.
    /// </summary>
    None = 0,
    
    /// <summary>
    /// A key.
    /// </summary>
    A = 1L << 0,
    
    /// <summary>
    /// B key.
    /// </summary>
    B = 1L << 1,
    
    /// <summary>
    /// C key.
    /// </summary>
    C = 1L << 2,
    
    /// <summary>
    /// D key.
    /// </summary>
    D = 1L << 3,
    
    /// <summary>
    /// E key.
    /// </summary>
    E = 1L << 4,
    
    /// <summary>
    /// F key.
    /// </summary>
    F = 1L << 5,
    
    /// <summary>
    /// G key.
    /// </summary>
    G = 1L << 6,
    
    /// <summary>
    /// H key.
    /// </summary>
    H = 1L << 7,
    
    /// <summary>
    /// I key.
    /// </summary>
    I = 1L << 8,
    
    /// <summary>
    /// J key.
    /// </summary>
    J = 1L << 9,
    
    /// <summary>
    /// K key.
    /// </summary>
    K = 1L << 10,
    
    /// <summary>
    /// L key.
    /// </summary>
    L = 1L << 11,
    
    /// <summary>
    /// M key.
    /// </summary>
    M = 1L << 12,
    
    /// <summary>
    /// N key.
    /// </summary>
    N = 1L << 13,
    
    /// <summary>
    /// O key.
    /// </summary>
    O = 1L << 14,
    
    /// <summary>
    /// P key.
    /// </summary>
    P = 1L << 15,
    
    /// <summary>
    /// Q key.
    /// </summary>
    Q = 1L << 16,
    
    /// <summary>
    /// R key.
    /// </summary>
    R = 1L << 17,
    
    /// <summary>
    /// S key.
    /// </summary>
    S = 1L << 18,
    
    /// <summary>
    /// T key.
    /// </summary>
    T = 1L << 19,
    
    /// <summary>
    /// U key.
    /// </summary>
    U = 1L << 20,
    
    /// <summary>
    /// V key.
    /// </summary>
    V = 1L << 21,
    
    /// <summary>
    /// W key.
    /// </summary>
    W = 1L << 22,
    
    /// <summary>
    /// X key.
    /// </summary>
    X = 1L << 23,
    
    /// <summary>
    /// Y key.
    /// </summary>
    Y = 1L << 24,
    
    /// <summary>
    /// Z key.
    /// </summary>
    Z = 1L << 25,
    
    /// <summary>
    /// 0 key.
    /// </summary>
    D0 = 1L << 26,
    
    /// <summary>
    /// 1 key.
    /// </summary>
    D1 = 1L << 27,
    
    /// <summary>
    /// 2 key.
    /// </summary>
    D2 = 1L << 28,
    
    /// <summary>
    /// 3 key.
    /// </summary>
    D3 = 1L << 29,
    
    /// <summary>
    /// 4 key.
    /// </summary>
    D4 = 1L << 30,
    
    /// <summary>
    /// 5 key.
    /// </summary>
    D5 = 1L << 31,
    
    /// <summary>
    /// 6 key.
    /// </summary>
    D6 = 1L << 32,
    
    /// <summary>
    /// 7 key.
    /// </summary>
    D7 = 1L << 33,
    
    /// <summary>
    /// 8 key.
    /// </summary>
    D8 = 1L << 34,
    
    /// <summary>
    /// 9 key.
    /// </summary>
    D9 = 1L << 35,
    
    /// <summary>
    /// Shift key.
    /// </summary>
    Shift = 1L << 36,
    
    /// <summary>
    /// Enter key.
    /// </summary>
    Enter = 1L << 37,
    
    /// <summary>
    /// Space key.
    /// </summary>
    Space = 1L << 38,
    
    /// <summary>
    /// Symbol shift key.
    /// </summary>
    SymbolShift = 1L << 39,

    /// <summary>
    /// Quotation mark, i.e. symbol shift and P.
    /// </summary>
    QuotationMark = SymbolShift | P
}
