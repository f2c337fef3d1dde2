using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TordeBex.OakCpu.Z80;

/// <summary>
/// The step table. Every T-state is one Step; an instruction is a chain of steps from the entry its
/// decode table gives. The chains are written below as machine cycles, one letter per cycle and one
/// comma-separated StepN number (empty for none) per T-state of the cycle:
/// M opcode fetch, H halted fetch, A interrupt acknowledge, F the first T-state of a fetch run by
/// the instruction itself (EI, prefixes), R memory read, W memory write, I port read, O port write,
/// X internal T-states. The cycle letter gives each T-state its pins and the bus action, which
/// comes on T1 of a memory cycle and on T2 of a port cycle; T-states past a cycle's length are
/// internal. "oN" is an instruction done by OverlapN alone, "hN" the same entering the halted loop,
/// "pN" the fixed step N. An instruction's last T-state runs a step that ends it (StepN setting
/// currentStep to 0, most often Step21 or Step29).
/// StepN numbers name the step methods, not places in Steps: the constants put IM1's first T-state
/// at 17 and IM2's at 30, where Step18 is an operand read and Step30 LD A,(BC)'s address. Places
/// 0-48 hold the fixed chains at those constants; the instruction chains follow from 49, shared
/// where their tails are equal.
/// </summary>
public sealed partial class Z80StepEmulator
{
    private static readonly Step[] Steps;

    /// <summary>
    /// Functions[N] is StepN, null where no StepN exists.
    /// </summary>
    private static readonly unsafe delegate*<Z80StepEmulator, ref ActionRequired, void>[] Functions =
    [
        &Step0, &Step1, &Step2, &Step3, &Step4, &Step5, &Step6, &Step7, &Step8, &Step9,
        &Step10, &Step11, &Step12, &Step13, &Step14, &Step15, &Step16, null, &Step18, &Step19,
        &Step20, &Step21, &Step22, &Step23, null, null, null, null, &Step28, &Step29,
        &Step30, &Step31, &Step32, null, null, null, &Step36, &Step37, &Step38, &Step39,
        &Step40, null, null, null, &Step44, &Step45, &Step46, &Step47, &Step48, null,
        null, null, &Step52, &Step53, &Step54, &Step55, &Step56, &Step57, &Step58, &Step59,
        null, null, null, &Step63, &Step64, &Step65, &Step66, &Step67, null, null,
        null, &Step71, &Step72, &Step73, &Step74, &Step75, &Step76, &Step77, &Step78, &Step79,
        null, &Step81, &Step82, &Step83, &Step84, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null,
        &Step130, &Step131, &Step132, &Step133, &Step134, &Step135, null, &Step137, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, &Step151, null, null, null, null, null, null, null, &Step159,
        null, null, null, null, null, null, null, &Step167, null, null,
        null, null, null, null, null, &Step175, null, null, null, null,
        null, null, null, &Step183, null, null, null, null, null, null,
        null, &Step191, null, null, null, null, null, null, null, &Step199,
        null, null, null, null, null, null, null, &Step207, null, &Step209,
        &Step210, &Step211, &Step212, &Step213, &Step214, &Step215, &Step216, &Step217, &Step218, &Step219,
        &Step220, &Step221, &Step222, &Step223, &Step224, &Step225, &Step226, &Step227, null, &Step229,
        &Step230, &Step231, &Step232, &Step233, &Step234, &Step235, &Step236, &Step237, &Step238, &Step239,
        &Step240, &Step241, &Step242, null, &Step244, null, &Step246, &Step247, &Step248, &Step249,
        null, &Step251, &Step252, &Step253, &Step254, &Step255, &Step256, &Step257, &Step258, null,
        null, null, null, null, null, &Step265, &Step266, null, null, null,
        null, null, null, null, &Step274, null, null, null, null, null,
        null, null, &Step282, null, null, null, null, null, null, null,
        &Step290, null, null, null, null, null, null, null, &Step298, null,
        null, null, null, null, null, null, &Step306, null, null, null,
        null, null, null, null, &Step314, null, null, null, null, null,
        null, null, &Step322, null, null, null, null, null, null, null,
        &Step330, null, null, null, null, null, null, null, &Step338, null,
        null, null, null, null, null, null, &Step346, null, null, null,
        null, null, null, null, &Step354, null, null, null, null, null,
        null, null, &Step362, null, null, null, null, null, null, null,
        &Step370, null, null, null, null, null, null, null, &Step378, null,
        null, null, null, null, null, null, &Step386, null, null, null,
        null, null, null, null, &Step394, &Step395, null, null, null, null,
        null, null, null, &Step403, null, null, null, null, null, null,
        null, &Step411, null, null, null, null, null, null, null, &Step419,
        null, null, null, null, null, null, null, &Step427, null, null,
        null, null, null, null, null, &Step435, null, null, null, null,
        null, null, null, &Step443, null, null, null, null, null, null,
        null, &Step451, null, null, null, null, null, null, null, &Step459,
        null, null, null, null, null, null, null, &Step467, null, null,
        null, null, null, null, null, &Step475, null, null, null, null,
        null, null, null, &Step483, null, null, null, null, null, null,
        null, &Step491, null, null, null, null, null, null, null, &Step499,
        null, null, null, null, null, null, null, &Step507, null, null,
        null, null, null, null, null, &Step515, null, null, &Step518, &Step519,
        &Step520, null, null, null, null, &Step525, &Step526, &Step527, null, null,
        null, &Step531, &Step532, &Step533, null, null, null, &Step537, &Step538, &Step539,
        null, null, null, &Step543, &Step544, &Step545, &Step546, &Step547, null, null,
        null, &Step551, &Step552, null, null, null, &Step556, &Step557, &Step558, &Step559,
        &Step560, &Step561, null, &Step563, &Step564, null, null, null, null, null,
        null, null, null, null, &Step574, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, &Step611, &Step612, &Step613, &Step614, &Step615, &Step616, null, &Step618, null,
        null, null, null, null, null, null, null, null, null, null,
        null, null, &Step632, null, null, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, null, null, &Step683, &Step684, &Step685, &Step686, &Step687, &Step688, &Step689,
        null, &Step691, &Step692, &Step693, &Step694, &Step695, &Step696, &Step697, &Step698, null,
        null, null, &Step702, null, &Step704, &Step705, &Step706, null, &Step708, &Step709,
        &Step710, &Step711, &Step712, &Step713, &Step714, &Step715, null, &Step717, null, &Step719,
        &Step720, &Step721, &Step722, &Step723, &Step724, &Step725, &Step726, &Step727, &Step728, null,
        &Step730, &Step731, &Step732, &Step733, null, &Step735, &Step736, &Step737, &Step738, &Step739,
        &Step740, &Step741, &Step742, &Step743, &Step744, &Step745, &Step746, &Step747, &Step748, &Step749,
        &Step750, &Step751, &Step752, &Step753, &Step754, &Step755, &Step756, &Step757, &Step758, &Step759,
        &Step760, &Step761, &Step762, &Step763, &Step764, &Step765, &Step766, &Step767, &Step768, &Step769,
        &Step770, &Step771, &Step772, &Step773, &Step774, &Step775, &Step776, &Step777, &Step778, &Step779,
        &Step780, &Step781, &Step782, &Step783, &Step784, &Step785, &Step786, &Step787, &Step788, null,
        null, &Step791, &Step792, null, null, &Step795, &Step796, &Step797, null, null,
        &Step800, null, null, null, null, null, null, null, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, &Step821, &Step822, &Step823, &Step824, &Step825, &Step826, &Step827, null, null,
        null, null, null, null, null, null, null, null, null, null,
        null, null, null, null, null, null, &Step846, null, &Step848, &Step849,
        &Step850, &Step851, &Step852, null, &Step854, &Step855, &Step856, &Step857, &Step858, &Step859,
        &Step860, &Step861, &Step862, &Step863, &Step864, &Step865, &Step866, &Step867, &Step868, &Step869,
        &Step870, &Step871, &Step872, &Step873, &Step874, &Step875, &Step876, &Step877, &Step878, &Step879,
        &Step880, &Step881, &Step882, &Step883, &Step884, &Step885, &Step886, &Step887, &Step888, &Step889,
        &Step890, &Step891, &Step892, &Step893, &Step894, &Step895, &Step896, &Step897, &Step898, &Step899,
        &Step900, &Step901, &Step902, &Step903, &Step904, &Step905, &Step906, &Step907, &Step908, &Step909,
        &Step910, &Step911, &Step912, &Step913, &Step914, &Step915, &Step916, &Step917, &Step918, &Step919,
        &Step920, &Step921, &Step922, &Step923, &Step924, &Step925, &Step926, &Step927, &Step928, &Step929,
        &Step930, &Step931, &Step932, &Step933, &Step934, &Step935, &Step936, &Step937, &Step938, &Step939,
        &Step940, &Step941, &Step942, &Step943, &Step944, &Step945, &Step946, &Step947, &Step948, &Step949,
        &Step950, &Step951, &Step952, &Step953, &Step954, &Step955, &Step956, &Step957, &Step958, &Step959,
        &Step960, &Step961, &Step962, &Step963, &Step964, &Step965, &Step966, &Step967, &Step968, &Step969,
        &Step970, &Step971, &Step972, &Step973, &Step974, &Step975, &Step976, &Step977, &Step978, &Step979,
        &Step980, &Step981, &Step982, &Step983, &Step984, &Step985, &Step986, &Step987, &Step988, &Step989,
        &Step990, &Step991, &Step992, &Step993, &Step994, &Step995, &Step996, &Step997, &Step998, &Step999,
        &Step1000, &Step1001, &Step1002, &Step1003, &Step1004, &Step1005, &Step1006, &Step1007, &Step1008, &Step1009,
        &Step1010, &Step1011, &Step1012, &Step1013, &Step1014, &Step1015, &Step1016, &Step1017, &Step1018, &Step1019,
        &Step1020, &Step1021, &Step1022, &Step1023, &Step1024, &Step1025, &Step1026, &Step1027, &Step1028, &Step1029,
        &Step1030, &Step1031, &Step1032
    ];

    /// <summary>
    /// Runs one T-state: the step's pins go out, the next step is set, and the step's function runs
    /// (it may replace the next step or the action). The caller then performs the returned action on
    /// Address and Data.
    /// </summary>
    public unsafe ActionRequired Step()
    {
        ref Step step = ref Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(Steps), currentStep);
        ActionRequired actionRequired = step.ActionRequired;
        pins = (byte)step.Pins;
        currentStep = step.NextStep;
        if (step.Function != null)
        {
            step.Function(this, ref actionRequired);
        }

        return actionRequired;
    }

    /// <summary>
    /// Runs the pending overlap once and clears it.
    /// </summary>
    private unsafe void ExecuteOverlap()
    {
        delegate*<Z80StepEmulator, void> overlap = overlapPipeline;
        if (overlap != null)
        {
            overlapPipeline = null;
            overlap(this);
        }
    }

    static Z80StepEmulator()
    {
        var builder = new StepBuilder();
        // Fixed steps 0-48 at the numbers the constants give: the fetch (decoding on T4, step 3),
        // the four prefixes' next fetch, the halted loop and the interrupt entries. IM0's T4 is the
        // fetch's decode, which runs the opcode read from the bus.
        builder.Place(OpcodeReadStep0, "M0,,1,2", 0);
        builder.Place(4, "F3", OpcodeReadStep1);
        builder.Place(5, "F4", OpcodeReadStep1);
        builder.Place(6, "F5", OpcodeReadStep1);
        builder.Place(7, "F6", OpcodeReadStep1);
        builder.Place(HaltedStep0, "H7,,1,8", HaltedStep0);
        builder.Place(IM0Step0, "A9,,,,1", 3);
        builder.Place(IM1Step0, "A9,,,,1, X W10,, W11,,21", 0);
        builder.Place(IM2Step0, "A9,,,,1,12 X W10,, W13,, R14,12, R15,16,21", 0);

        string[] noPrefix = new string[256], prefixDD = new string[256], prefixED = new string[256];
        string[] prefixCB = new string[256], ddcb = new string[256], fdcb = new string[256];
        Split(NoPrefixLow).CopyTo(noPrefix, 0);
        Split(NoPrefixHigh).CopyTo(noPrefix, 0xC0);
        Split(PrefixDDLow).CopyTo(prefixDD, 0);
        Split(PrefixDDHigh).CopyTo(prefixDD, 0xC0);
        Array.Fill(prefixED, "o351");
        Split(PrefixEDBlock).CopyTo(prefixED, 0x40);
        Split(PrefixEDRepeat).CopyTo(prefixED, 0xA0);
        string[] load = ["20", "19", "38", "37", "54", "53", "", "83"];
        for (var opcode = 0; opcode < 256; opcode++)
        {
            int x = opcode >> 6, y = (opcode >> 3) & 7, z = opcode & 7, zi = z == 7 ? 6 : z;
            if (x is 1 or 2)
            {
                var alu = y == 1 ? ",219" : $"{151 + 8 * y},29";
                noPrefix[opcode] = MainBlock(opcode, "h60", $"R76,{load[y]},21", $"W{130 + z},,21", "o0", 24, 61, 67, y == 0 ? "R76,,151" : $"R76,{151 + 8 * y},29");
                prefixDD[opcode] = MainBlock(opcode, "h411", $"R557,, X,,,,574 R,{load[y]},21", $"R557,, X,,,,{611 + z} W,,21", "o351", 375, 412, 418, "R557,, X,,,,574 R," + (y == 0 ? "632,29" : alu));
            }

            // CB: register forms are overlaps, seven a row of eight; (HL) reads, works on the
            // internal T-state and writes back. DDCB/FDCB read (IX+d)/(IY+d) the same way.
            prefixCB[opcode] = z != 6 ? "o" + (127 + 7 * (opcode >> 3) + zi) : x switch
            {
                0 => $"R265,, X{266 + 8 * y} W,,29",
                1 => $"R265,, X{330 + 8 * y}",
                2 => $"R394,, X{395 + 8 * y} W,,21",
                _ => $"R394,, X{459 + 8 * y} W,,21"
            };
            var indexed = x switch
            {
                0 => $" X{(z == 6 ? 266 + 8 * y : 856 + 7 * y + zi)} W,,29",
                1 => $"{912 + y} X29",
                2 => $" X{(z == 6 ? 395 + 8 * y : 920 + 7 * y + zi)} W,,21",
                _ => $" X{(z == 6 ? 459 + 8 * y : 976 + 7 * y + zi)} W,,21"
            };
            ddcb[opcode] = "R855,," + indexed;
            fdcb[opcode] = "R1032,," + indexed;
        }

        OpcodeStepTableNoPrefix = builder.Table(noPrefix, null, null);
        OpcodeStepTablePrefixCB = builder.Table(prefixCB, null, null);
        OpcodeStepTablePrefixDD = builder.Table(prefixDD, null, null);
        OpcodeStepTablePrefixED = builder.Table(prefixED, null, null);
        prefixDD[0xDD] = "o526";
        prefixDD[0xFD] = "p7";
        OpcodeStepTablePrefixFD = builder.Table(prefixDD, FDFunctions, FDOverlaps);
        OpcodeStepTableDDCB = builder.Table(ddcb, null, null);
        OpcodeStepTableFDCB = builder.Table(fdcb, null, null);
        InterruptModeStepTable = [IM0Step0, IM1Step0, IM2Step0];
        Steps = builder.ToArray();
    }

    /// <summary>
    /// Opcodes 0x40-0xBF of the unprefixed and DD tables: LD r,r' (overlaps from ldBase, row A
    /// from ldA, LD r,r as same), HALT, LD r,(HL), LD (HL),r and the ALU block (overlaps from
    /// aluBase, (HL) as aluMemory).
    /// </summary>
    private static string MainBlock(int opcode, string halt, string loadMemory, string storeMemory, string same, int ldBase, int ldA, int aluBase, string aluMemory)
    {
        int y = (opcode >> 3) & 7, z = opcode & 7, zi = z == 7 ? 6 : z;
        if (opcode == 0x76)
        {
            return halt;
        }

        if (opcode >= 0x80)
        {
            return z == 6 ? aluMemory : "o" + (aluBase + 7 * y + zi);
        }

        if (z == 6 || y == 6 || y == z)
        {
            return z == 6 ? loadMemory : y == 6 ? storeMemory : same;
        }

        return "o" + (y == 7 ? ldA + z : ldBase + 6 * y + zi - (zi > y ? 1 : 0));
    }

    private static string[] Split(string table) => table.Split('|');

    // Unprefixed 0x00-0x3F and 0xC0-0xFF, eight opcodes a line; 0x40-0xBF follow a rule (MainBlock).
    private const string NoPrefixLow =
        "o0|R18,19, R18,20,21|W22,,21|X23,21|o1|o2|R18,20,21|o3|" + // NOP, LD BC,nn, LD (BC),A, INC BC, INC B, DEC B, LD B,n, RLCA
        "o4|X,,,,,28,29|R30,31,21|X32,21|o5|o6|R18,19,21|o7|" + // EX AF,AF', ADD HL,BC, LD A,(BC), DEC BC, INC C, DEC C, LD C,n, RRCA
        "X R18,,36 X,,,,21|R18,37, R18,38,21|W39,,21|X40,21|o8|o9|R18,38,21|o10|" + // DJNZ, LD DE,nn, LD (DE),A, INC DE, INC D, DEC D, LD D,n, RLA
        "R18,, X,,,44,21|X,,,,,45,29|R46,47,21|X48,21|o11|o12|R18,37,21|o13|" + // JR, ADD HL,DE, LD A,(DE), DEC DE, INC E, DEC E, LD E,n, RRA
        "R18,,52 X,,,44,21|R18,53, R18,54,21|R18,55, R18,56, W57,, W58,,21|X59,21|o14|o15|R18,54,21|o16|" + // JR NZ, LD HL,nn, LD (nn),HL, INC HL, INC H, DEC H, LD H,n, DAA
        "R18,,63 X,,,44,21|X,,,,,64,29|R18,55, R18,56, R65,53, R66,54,21|X67,21|o17|o18|R18,53,21|o19|" + // JR Z, ADD HL,HL, LD HL,(nn), DEC HL, INC L, DEC L, LD L,n, CPL
        "R18,,71 X,,,44,21|R18,72, R18,73,21|R18,55, R18,56, W74,,21|X75,21|R76,, X77 W,,29|R76,, X78 W,,29|R18,, W79,,21|o20|" + // JR NC, LD SP,nn, LD (nn),A, INC SP, INC (HL), DEC (HL), LD (HL),n, SCF
        "R18,,81 X,,,44,21|X,,,,,82,29|R18,55, R18,56, R65,83,21|X84,21|o21|o22|R18,83,21|o23"; // JR C, ADD HL,SP, LD A,(nn), DEC SP, INC A, DEC A, LD A,n, CCF

    private const string NoPrefixHigh =
        "X52 R209,55, R209,210,21|R209,19, R209,20,21|R18,55, R18,56,211|R18,55, R18,210,21|R18,55, R18,56,52 X W212,, W213,,21|X W214,, W215,,21|R216,,151|X W212,, W217,,21|" + // RET NZ, POP BC, JP NZ, JP, CALL NZ, PUSH BC, ADD A,n, RST 0
        "X63 R209,55, R209,210,21|R209,55, R209,210,21|R18,55, R18,56,218|p4|R18,55, R18,56,63 X W212,, W213,,21|R18,55, R18,56, X W212,, W213,,21|R18,,219|X W212,, W220,,21|" + // RET Z, RET, JP Z, CB, CALL Z, CALL, ADC A,n, RST 8
        "X71 R209,55, R209,210,21|R209,37, R209,38,21|R18,55, R18,56,221|R18,222, O223,224,,21|R18,55, R18,56,71 X W212,, W213,,21|X W225,, W226,,21|R18,167,29|X W212,, W227,,21|" + // RET NC, POP DE, JP NC, OUT (n),A, CALL NC, PUSH DE, SUB n, RST 10
        "X81 R209,55, R209,210,21|o123|R18,55, R18,56,229|R18,222, I223,,230,21|R18,55, R18,56,81 X W212,, W213,,21|p5|R18,175,29|X W212,, W231,,21|" + // RET C, EXX, JP C, IN A,(n), CALL C, DD, SBC A,n, RST 18
        "X232 R209,55, R209,210,21|R209,53, R209,54,21|R18,55, R18,56,233|R234,55, R235,56, X W236,, W237,,,,238|R18,55, R18,56,232 X W212,, W213,,21|X W239,, W240,,21|R18,183,29|X W212,, W241,,21|" + // RET PO, POP HL, JP PO, EX (SP),HL, CALL PO, PUSH HL, AND n, RST 20
        "X242 R209,55, R209,210,21|o124|R18,55, R18,56,244|o125|R18,55, R18,56,242 X W212,, W213,,21|p6|R18,191,29|X W212,, W246,,21|" + // RET PE, JP (HL), JP PE, EX DE,HL, CALL PE, ED, XOR n, RST 28
        "X247 R209,55, R209,210,21|R209,248, R209,83,21|R18,55, R18,56,249|o126|R18,55, R18,56,247 X W212,, W213,,21|X W251,, W252,,21|R18,199,29|X W212,, W253,,21|" + // RET P, POP AF, JP P, DI, CALL P, PUSH AF, OR n, RST 30
        "X254 R209,55, R209,210,21|X255,21|R18,55, R18,56,256|F257|R18,55, R18,56,254 X W212,, W213,,21|p7|R18,207,29|X W212,, W258,,21"; // RET M, LD SP,HL, JP M, EI, CALL M, FD, CP n, RST 38

    // DD 0x00-0x3F and 0xC0-0xFF; the FD table is this one through FDFunctions and FDOverlaps.
    private const string PrefixDDLow =
        "o351|R518,19, R18,20,21|W519,,21|X520,21|o352|o353|R518,20,21|o354|" +
        "o355|X525,,,,,,29|R526,31,21|X527,21|o356|o357|R518,19,21|o358|" +
        "X531 R18,,36 X,,,,21|R518,37, R18,38,21|W532,,21|X533,21|o359|o360|R518,38,21|o361|" +
        "R518,, X,,,44,21|X537,,,,,,29|R538,47,21|X539,21|o362|o363|R518,37,21|o364|" +
        "R518,,52 X,,,44,21|R518,543, R18,544,21|R518,55, R18,56, W545,, W546,,21|X547,21|o365|o366|R518,544,21|o367|" + // JR NZ, LD IX,nn, LD (nn),IX, INC IX, INC IXH, DEC IXH, LD IXH,n, DAA
        "R518,,63 X,,,44,21|X551,,,,,,29|R518,55, R18,56, R65,543, R66,544,21|X552,21|o368|o369|R518,543,21|o370|" +
        "R518,,71 X,,,44,21|R518,72, R18,73,21|R518,55, R18,56, W74,,21|X556,21|R557,, X,,,,559 R,, X77 W,,29|R557,, X,,,,559 R,, X78 W,,29|R557,558, R18,, X,561 W,,21|o371|" + // .., INC (IX+d), DEC (IX+d), LD (IX+d),n, SCF
        "R518,,81 X,,,44,21|X563,,,,,,29|R518,55, R18,56, R65,83,21|X564,21|o372|o373|R518,83,21|o374";

    private const string PrefixDDHigh =
        "X683 R209,55, R209,210,21|R684,19, R209,20,21|R518,55, R18,56,211|R518,55, R18,210,21|R518,55, R18,56,52 X W212,, W213,,21|X531 W214,, W215,,21|R518,,151|X531 W212,, W217,,21|" +
        "X685 R209,55, R209,210,21|R684,55, R209,210,21|R518,55, R18,56,218|R686,560, R18,, X,687|R518,55, R18,56,63 X W212,, W213,,21|R518,55, R18,56, X W212,, W213,,21|R518,,219|X531 W212,, W220,,21|" + // .., DD CB d: d, then the opcode read as data
        "X688 R209,55, R209,210,21|R684,37, R209,38,21|R518,55, R18,56,221|R518,222, O223,224,,21|R518,55, R18,56,71 X W212,, W213,,21|X531 W225,, W226,,21|R518,167,29|X531 W212,, W227,,21|" +
        "X689 R209,55, R209,210,21|o474|R518,55, R18,56,229|R518,222, I223,,230,21|R518,55, R18,56,81 X W212,, W213,,21|p5|R518,175,29|X531 W212,, W231,,21|" +
        "X691 R209,55, R209,210,21|R684,543, R209,544,21|R518,55, R18,56,233|R692,55, R235,56, X W693,, W694,,,,695|R518,55, R18,56,232 X W212,, W213,,21|X531 W696,, W697,,21|R518,183,29|X531 W212,, W241,,21|" + // .., POP IX, .., EX (SP),IX, .., PUSH IX
        "X698 R209,55, R209,210,21|o475|R518,55, R18,56,244|o476|R518,55, R18,56,242 X W212,, W213,,21|o477|R518,191,29|X531 W212,, W246,,21|" + // .., JP (IX), .., EX DE,HL, .., DD ED goes on as ED
        "X702 R209,55, R209,210,21|R684,248, R209,83,21|R518,55, R18,56,249|o478|R518,55, R18,56,247 X W212,, W213,,21|X531 W251,, W252,,21|R518,199,29|X531 W212,, W253,,21|" +
        "X704 R209,55, R209,210,21|X705,21|R518,55, R18,56,256|F706|R518,55, R18,56,254 X W212,, W213,,21|o479|R518,207,29|X531 W212,, W258,,21"; // .., LD SP,IX, .., EI, .., DD FD goes on as FD

    // ED 0x40-0x7F (IN r,(C), OUT (C),r, SBC/ADC HL,rr, LD (nn),rr, NEG, RETN/RETI, IM, LD I/R, RRD/RLD)
    // and 0xA0-0xBF (block instructions); every other ED opcode is an 8 T-state no-operation.
    private const string PrefixEDBlock =
        "I708,709,,710|O711,712,,21|X713,,,,,,29|R518,55, R18,56, W714,, W715,,21|o480|R684,55, R209,210,717|o481|X719|" +
        "I708,709,,720|O721,712,,21|X722,,,,,,29|R518,55, R18,56, R65,19, R66,20,21|o480|R684,55, R209,210,717|o481|X723|" +
        "I708,709,,724|O725,712,,21|X726,,,,,,29|R518,55, R18,56, W727,, W728,,21|o480|R684,55, R209,210,717|o482|X730|" +
        "I708,709,,731|O732,712,,21|X733,,,,,,29|R518,55, R18,56, R65,37, R66,38,21|o480|R684,55, R209,210,717|o483|X735|" +
        "I708,709,,736|O737,712,,21|X738,,,,,,29|R518,55, R18,56, W57,, W58,,21|o480|R684,55, R209,210,717|o481|R265,, X,,,739 W,,29|" +
        "I708,709,,740|O741,712,,21|X742,,,,,,29|R518,55, R18,56, R65,53, R66,54,21|o480|R684,55, R209,210,717|o481|R265,, X,,,743 W,,29|" +
        "I708,709,,744|O745,712,,21|X746,,,,,,29|R518,55, R18,56, W747,, W748,,21|o480|R684,55, R209,210,717|o482|o351|" +
        "I708,709,,749|O750,712,,21|X751,,,,,,29|R518,55, R18,56, R65,72, R66,73,21|o480|R684,55, R209,210,717|o483|o351";

    private const string PrefixEDRepeat =
        "R752,, W753,,,,754|R752,, X,,,,755|X756 I757,758,, W759,,29|X756 R760,761, O757,712,,762|o351|o351|o351|o351|" + // LDI, CPI, INI, OUTI
        "R763,, W764,,,,754|R763,, X,,,,765|X756 I757,766,, W767,,29|X756 R768,761, O757,769,,762|o351|o351|o351|o351|" + // LDD, CPD, IND, OUTD
        "R752,, W753,,,,770 X,,,771,29|R752,, X,,,,772 X,,,773,29|X756 I757,758,, W760,,774 X775,,,,776|X756 R760,761, O757,712,,777 X775,,,,778|o351|o351|o351|o351|" + // LDIR, CPIR, INIR, OTIR
        "R763,, W764,,,,770 X,,,771,29|R763,, X,,,,779 X,,,773,29|X756 I757,766,, W768,,780 X775,,,,781|X756 R768,761, O757,769,,777 X775,,,,778|o351|o351|o351|o351"; // LDDR, CPDR, INDR, OTDR

    /// <summary>
    /// The IY steps that stand for the IX ones in the FD table.
    /// </summary>
    private static readonly Dictionary<int, int> FDFunctions = new()
    {
        [525] = 782, [537] = 783, [543] = 784, [544] = 785, [545] = 786, [546] = 787, [547] = 788, [551] = 791,
        [552] = 792, [559] = 795, [561] = 796, [563] = 797, [574] = 800, [611] = 821, [612] = 822, [613] = 823,
        [614] = 824, [615] = 825, [616] = 826, [618] = 827, [686] = 846, [693] = 848, [694] = 849, [695] = 850,
        [696] = 851, [697] = 852, [705] = 854
    };

    private static readonly Dictionary<int, int> FDOverlaps = new()
    {
        [365] = 484, [366] = 485, [368] = 486, [369] = 487, [378] = 488, [379] = 489, [384] = 490, [385] = 491,
        [390] = 492, [391] = 493, [396] = 494, [397] = 495, [399] = 496, [400] = 497, [401] = 498, [402] = 499,
        [403] = 500, [404] = 501, [405] = 502, [406] = 503, [407] = 504, [408] = 505, [409] = 506, [410] = 507,
        [416] = 508, [417] = 509, [422] = 510, [423] = 511, [429] = 512, [430] = 513, [436] = 514, [437] = 515,
        [443] = 516, [444] = 517, [450] = 518, [451] = 519, [457] = 520, [458] = 521, [464] = 522, [465] = 523,
        [471] = 524, [472] = 525, [475] = 527
    };

    /// <summary>
    /// Lays the chains out in Steps. Chains are built from their last T-state back, and a step
    /// equal to one already made is shared, so instructions that end alike share their tails.
    /// </summary>
    private sealed unsafe class StepBuilder
    {
        private readonly List<Step> steps = [.. new Step[IM2Step0 + 19]];
        private readonly Dictionary<(nint, nint, ushort, ActionRequired, Z80Pins), ushort> known = [];

        public Step[] ToArray() => [.. steps];

        public void Place(ushort first, string cycles, ushort next)
        {
            var chain = Parse(cycles, null);
            for (var i = 0; i < chain.Count; i++)
            {
                var step = chain[i];
                step.NextStep = i == chain.Count - 1 ? next : (ushort)(first + i + 1);
                steps[first + i] = step;
            }
        }

        public ushort[] Table(string[] entries, Dictionary<int, int>? functions, Dictionary<int, int>? overlaps)
        {
            var table = new ushort[256];
            for (var i = 0; i < 256; i++)
            {
                table[i] = Entry(entries[i], functions, overlaps);
            }

            return table;
        }

        private ushort Entry(string entry, Dictionary<int, int>? functions, Dictionary<int, int>? overlaps)
        {
            if (entry[0] == 'p')
            {
                return ushort.Parse(entry.AsSpan(1));
            }

            if (entry[0] is 'o' or 'h')
            {
                var overlap = Map(int.Parse(entry.AsSpan(1)), overlaps);
                return Add(new Step { Overlap = Overlaps[overlap + 1], NextStep = entry[0] == 'h' ? HaltedStep0 : (ushort)0 });
            }

            var chain = Parse(entry, functions);
            ushort next = 0;
            for (var i = chain.Count - 1; i >= 0; i--)
            {
                var step = chain[i];
                step.NextStep = next;
                next = Add(step);
            }

            return next;
        }

        private ushort Add(Step step)
        {
            var key = ((nint)step.Function, (nint)step.Overlap, step.NextStep, step.ActionRequired, step.Pins);
            if (!known.TryGetValue(key, out var index))
            {
                index = (ushort)steps.Count;
                steps.Add(step);
                known.Add(key, index);
            }

            return index;
        }

        private static int Map(int number, Dictionary<int, int>? map) => map != null && map.TryGetValue(number, out var mapped) ? mapped : number;

        private static List<Step> Parse(string cycles, Dictionary<int, int>? functions)
        {
            var chain = new List<Step>();
            foreach (var cycle in cycles.Split(' '))
            {
                var (pins, actionAt, action) = Cycle(cycle[0]);
                var numbers = cycle[1..].Split(',');
                for (var t = 0; t < numbers.Length; t++)
                {
                    chain.Add(new Step
                    {
                        Function = numbers[t].Length == 0 ? null : Functions[Map(int.Parse(numbers[t]), functions)],
                        Pins = t < pins.Length ? pins[t] : Z80Pins.None,
                        ActionRequired = t == actionAt ? action : ActionRequired.None
                    });
                }
            }

            return chain;
        }

        private static (Z80Pins[] Pins, int ActionAt, ActionRequired Action) Cycle(char kind) => kind switch
        {
            'M' => ([Z80Pins.M1, Z80Pins.M1 | Z80Pins.MREQ | Z80Pins.RD, Z80Pins.MREQ | Z80Pins.RFSH, Z80Pins.MREQ | Z80Pins.RFSH], 0, ActionRequired.OpcodeRead),
            'H' => ([Z80Pins.M1 | Z80Pins.HALT, Z80Pins.M1 | Z80Pins.MREQ | Z80Pins.RD | Z80Pins.HALT, Z80Pins.MREQ | Z80Pins.RFSH | Z80Pins.HALT, Z80Pins.MREQ | Z80Pins.RFSH | Z80Pins.HALT], 0, ActionRequired.OpcodeRead),
            'F' => ([Z80Pins.M1], 0, ActionRequired.OpcodeRead),
            'A' => ([Z80Pins.M1, Z80Pins.M1, Z80Pins.M1 | Z80Pins.IORQ, Z80Pins.M1 | Z80Pins.IORQ, Z80Pins.MREQ | Z80Pins.RFSH, Z80Pins.MREQ | Z80Pins.RFSH], 2, ActionRequired.IORead),
            'R' => ([Z80Pins.None, Z80Pins.MREQ | Z80Pins.RD, Z80Pins.MREQ | Z80Pins.RD], 0, ActionRequired.MemoryRead),
            'W' => ([Z80Pins.None, Z80Pins.MREQ | Z80Pins.WR, Z80Pins.MREQ | Z80Pins.WR], 0, ActionRequired.MemoryWrite),
            'I' => ([Z80Pins.None, Z80Pins.IORQ | Z80Pins.RD, Z80Pins.IORQ | Z80Pins.RD, Z80Pins.IORQ | Z80Pins.RD], 1, ActionRequired.IORead),
            'O' => ([Z80Pins.None, Z80Pins.IORQ | Z80Pins.WR, Z80Pins.IORQ | Z80Pins.WR, Z80Pins.IORQ | Z80Pins.WR], 1, ActionRequired.IOWrite),
            _ => ([], -1, ActionRequired.None)
        };
    }
}
