// Stand-in for the Deathchase game image (cannot be had): Space fires and hits (100 points), 9 accelerates
// (10 points a frame); 1 steers left into the trees, which is the crash (6711h, a life is lost). Data at the addresses
// Deathchase reads: lives 6987h (one ASCII digit), score 6BCDh and high score 6BD6h (six ASCII digits).
namespace TordeBex.Oak.Stubs.Games;

public static class DeathchaseImage
{
    /// <summary>The last segment of Deathchase's first URL: the name WebSourceGame caches it under.</summary>
    public const string FileName = "Deathchase_1983_Micromega.z80";

    public static byte[] Build() => StandInImage.Build(Program, 0x657F);

    private const string Program = """
        org 657fh
        entry:
        ld sp,0ff00h
        ld hl,6bcdh
        ld b,6
        clear:
        ld (hl),30h
        inc hl
        djnz clear
        ld a,33h
        ld (6987h),a            ; three lives
        jp main
        org 663dh
        main:
        halt
        ld a,7fh
        in a,(0feh)
        bit 0,a                 ; Space: fire
        call z,hundreds
        ld a,0efh
        in a,(0feh)
        bit 1,a                 ; 9: accelerate
        call z,tens
        ld a,0f7h
        in a,(0feh)
        bit 0,a                 ; 1: left, into the trees
        jp z,crash
        jr main
        hundreds:
        ld hl,6bd0h
        jr digit
        tens:
        ld hl,6bd1h
        digit:
        ld a,(hl)
        inc a
        cp 3ah
        jr nz,store
        ld (hl),30h
        dec hl
        jr digit
        store:
        ld (hl),a
        ret
        org 6711h
        crash:
        ld hl,6987h
        dec (hl)
        jp main
        org 6987h
        defb "3"
        org 6bcdh
        defb "000000"           ; score
        defb "000"              ; -
        defb "000000"           ; high score
        """;
}
