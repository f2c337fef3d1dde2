// Stand-in for the Manic Miner game image (cannot be had): a miner walks along one row. P walks right (10 points);
// eight steps reach the exit (the completed-cavern routine, 9028h). O walks left; at the left wall, or when the air
// runs out, the miner dies (88FFh, a life is lost). Space jumps (1 point). Data at the addresses ManicMiner reads:
// cavern name 8000h, air 80BCh and clock 80BDh, cavern 8407h, high score 841Fh and score 8425h (ASCII digits),
// lives 8457h, Kempston flag 8459h.
namespace TordeBex.Oak.Stubs.Games;

public static class ManicMinerImage
{
    /// <summary>The last segment of ManicMiner's first URL: the name WebSourceGame caches it under.</summary>
    public const string FileName = "Manic_Miner_1983_Bug_Byte_Software.z80";

    public static byte[] Build() => StandInImage.Build(Program, 0x8400);

    private const string Program = """
        org 8000h
        defb "         Stand-in cavern        "
        org 80bch
        defb 2eh,0f8h          ; air 46 (ten units above 36), clock 248
        org 8400h
        jp reset
        defb 0,0,0,0            ; 8403h
        defb 0                  ; 8407h cavern
        org 841fh
        defb "000000"           ; high score
        defb "0000000000"       ; score
        org 8457h
        defb 2,0,0              ; lives, -, Kempston joystick
        x:
        defb 0                  ; the miner's column
        reset:
        ld sp,0ff00h
        jp menu
        org 862fh
        menu:
        halt
        jr menu
        org 8684h
        start:
        ld hl,8425h
        ld b,10
        clear:
        ld (hl),30h
        inc hl
        djnz clear
        ld hl,80bch
        ld (hl),2eh
        inc hl
        ld (hl),0f8h
        xor a
        ld (x),a
        jp main
        org 870eh
        main:
        halt
        ld a,7fh
        in a,(0feh)
        bit 0,a                 ; Space: jump
        call z,units
        ld a,0dfh
        in a,(0feh)
        bit 1,a                 ; O: left
        jr z,left
        bit 0,a                 ; P: right
        jr z,right
        jr air
        left:
        ld a,(x)
        or a
        jp z,death              ; walked into the wall
        dec a
        ld (x),a
        jr draw
        right:
        call tens
        ld a,(x)
        inc a
        ld (x),a
        cp 8
        jp z,completed          ; reached the exit
        draw:
        ld l,a
        ld h,59h
        ld (hl),20h             ; green paper under the miner
        air:
        ld hl,80bdh
        ld a,(hl)
        sub 8
        ld (hl),a
        jr nz,main
        ld (hl),0f8h
        dec hl
        dec (hl)
        ld a,(hl)
        cp 24h
        jp z,death              ; out of air
        jr main
        org 88ffh
        death:
        ld hl,8457h
        dec (hl)
        jp menu
        tens:
        ld hl,842dh
        jr digit
        units:
        ld hl,842eh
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
        org 9028h
        completed:
        ld hl,8407h
        inc (hl)
        jp menu
        """;
}
