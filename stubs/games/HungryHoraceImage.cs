// Stand-in for the Hungry Horace game image (cannot be had): I eats a small flower (1 point), P a big one (10),
// Q the bell (100); Z walks into the guard, which is death (673Ah, a life is lost). Data at the addresses HungryHorace
// reads: sound flag 7C69h (31 on, 7 off), score 7C73h and high score 7C75h (words), lives 7C78h.
// The embedded resource TordeBexOakEmuMachinesZXSpectrumGames/src/Resources/HungryHorace.z80 is this image:
// rebuild it with `dotnet run --project stubs/games -- DIR` and copy DIR/HungryHorace.z80 there.
namespace TordeBex.Oak.Stubs.Games;

public static class HungryHoraceImage
{
    public const string FileName = "HungryHorace.z80";

    public static byte[] Build() => StandInImage.Build(Program, 0x6000);

    private const string Program = """
        org 6000h
        entry:
        ld sp,0ff00h
        ld a,1fh
        ld (7c69h),a            ; sound on
        jp title
        org 6086h
        title:
        halt
        jr title
        org 60c2h
        start:
        ld hl,0
        ld (7c73h),hl           ; score
        ld a,3
        ld (7c78h),a            ; lives
        jp main
        org 6229h
        main:
        halt
        ld de,1
        ld a,0dfh
        in a,(0feh)
        bit 2,a                 ; I: left, a small flower
        jr z,eat
        ld e,10
        bit 0,a                 ; P: right, a big flower
        jr z,eat
        ld a,0fbh
        in a,(0feh)
        ld e,100
        bit 0,a                 ; Q: up, the bell
        jr z,eat
        ld a,0feh
        in a,(0feh)
        bit 1,a                 ; Z: down, into the guard
        jp z,death
        jr main
        eat:
        ld hl,(7c73h)
        add hl,de
        ld (7c73h),hl
        jr main
        org 673ah
        death:
        ld hl,7c78h
        dec (hl)
        jp title
        org 7c69h
        defb 1fh
        org 7c73h
        defw 0,0                ; score, high score
        defb 3                  ; lives (7C78h)
        """;
}
