using System.Reflection;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Steps with fixed numbers: the opcode read is step 0, HALT and Halt_cycle queue step 5, and
    /// HandleInterrupts queues the step InterruptModeStepTable holds for IM. Every other handler
    /// gets the next number when a table first names it.
    /// </summary>
    private static readonly string[] FixedSteps =
        [nameof(OpcodeRead), nameof(Interrupt_Mode_1), nameof(Interrupt_Mode_2), nameof(Prefix_DDCB), nameof(Prefix_FDCB), nameof(Halt_cycle)];

    /// <summary>
    /// The handlers of the unprefixed opcodes 00..3F and C0..FF; 40..BF follow a pattern.
    /// </summary>
    private const string NoPrefixNames = """
        NOP LD_BC_nn LD_BC_A INC_BC INC_B DEC_B LD_B_n RLCA EX_AF_AF_shadow ADD_HL_BC LD_A_BC DEC_BC INC_C DEC_C LD_C_n RRCA
        DJNZ_d LD_DE_nn LD_DE_A INC_DE INC_D DEC_D LD_D_n RLA JR_d ADD_HL_DE LD_A_DE DEC_DE INC_E DEC_E LD_E_n RRA
        JR_NZ_d LD_HL_nn LD_nn_HL INC_HL INC_H DEC_H LD_H_n DAA JR_Z_d ADD_HL_HL LD_HL_nn_2A DEC_HL INC_L DEC_L LD_L_n CPL
        JR_NC_d LD_SP_nn LD_nn_A INC_SP INC_HL_34 DEC_HL_35 LD_HL_n SCF JR_C_d ADD_HL_SP LD_A_nn DEC_SP INC_A DEC_A LD_A_n CCF
        RET_NZ POP_BC JP_NZ JP CALL_NZ_nn PUSH_BC ADD_A_n RST_0x00 RET_Z RET JP_Z Prefix_CB CALL_Z_nn CALL_nn ADC_A_n RST_0x08
        RET_NC POP_DE JP_NC OUT_n_A CALL_NC_nn PUSH_DE SUB_n RST_0x10 RET_C EXX JP_C IN_A_n CALL_C_nn Prefix_DD SBC_n RST_0x18
        RET_PO POP_HL JP_PO EX_SP_HL CALL_PO_nn PUSH_HL AND_n RST_0x20 RET_PE JP_HL JP_PE EX_DE_HL CALL_PE_nn Prefix_ED XOR_n RST_0x28
        RET_P POP_AF JP_P DI CALL_P_nn PUSH_AF OR_n RST_0x30 RET_M LD_SP_HL JP_M EI CALL_M_nn Prefix_FD CP_n RST_0x38
        """;

    /// <summary>
    /// ED 40..7F, the mirrors of NEG, RETN and IM included; ED A0..BF follows. The other ED
    /// opcodes do nothing, like NOP_DD_00.
    /// </summary>
    private const string PrefixEDNames = """
        IN_B_C OUT_B_C SBC_HL_BC LD_nn_BC NEG RETN IM_0 LD_I_A IN_C_C OUT_C_C ADC_HL_BC LD_BC_nn_ED_4B NEG RETI IM_0 LD_R_A
        IN_D_C OUT_D_C SBC_HL_DE LD_nn_DE NEG RETN IM_1 LD_A_I IN_E_C OUT_E_C ADC_HL_DE LD_DE_nn_ED_5B NEG RETN IM_2 LD_A_R
        IN_H_C OUT_H_C SBC_HL_HL LD_nn_HL_ED_63 NEG RETN IM_0 RRD IN_L_C OUT_L_C ADC_HL_HL LD_HL_nn_ED_6B NEG RETN IM_0 RLD
        IN_C OUT_C SBC_HL_SP LD_nn_SP NEG RETN IM_1 NOP_DD_00 IN_A_C OUT_A_C ADC_HL_SP LD_SP_nn_ED_7B NEG RETN IM_2 NOP_DD_00
        LDI CPI INI OUTI NOP_DD_00 NOP_DD_00 NOP_DD_00 NOP_DD_00 LDD CPD IND OUTD NOP_DD_00 NOP_DD_00 NOP_DD_00 NOP_DD_00
        LDIR CPIR INIR OTIR NOP_DD_00 NOP_DD_00 NOP_DD_00 NOP_DD_00 LDDR CPDR INDR OTDR NOP_DD_00 NOP_DD_00 NOP_DD_00 NOP_DD_00
        """;

    /// <summary>
    /// A DD opcode runs the DD copy of the unprefixed handler, NAME_DD_nn, where there is one; the
    /// other DD opcodes run these, in opcode order. The FD list is the same with IY.
    /// </summary>
    private const string PrefixDDNames = """
        ADD_IX_BC ADD_IX_DE LD_IX_nn LD_nn_IX INC_IX INC_IXH DEC_IXH LD_IXH_n ADD_IX_IX LD_IX_nn_DD_2A DEC_IX INC_IXL DEC_IXL LD_IXL_n
        INC_IX_plus_d DEC_IX_plus_d LD_IX_plus_d_n ADD_IX_SP LD_B_IXH LD_B_IXL LD_B_IX_plus_d LD_C_IXH LD_C_IXL LD_C_IX_plus_d
        LD_D_IXH LD_D_IXL LD_D_IX_plus_d LD_E_IXH LD_E_IXL LD_E_IX_plus_d LD_IXH_B LD_IXH_C LD_IXH_D LD_IXH_E LD_IXH_IXH LD_IXH_IXL
        LD_H_IX_plus_d LD_IXH_A LD_IXL_B LD_IXL_C LD_IXL_D LD_IXL_E LD_IXL_IXH LD_IXL_IXL LD_L_IX_plus_d LD_IXL_A LD_IX_plus_d_B
        LD_IX_plus_d_C LD_IX_plus_d_D LD_IX_plus_d_E LD_IX_plus_d_H LD_IX_plus_d_L LD_IX_plus_d_A LD_A_IXH LD_A_IXL LD_A_IX_plus_d
        ADD_A_IXH ADD_A_IXL ADD_A_IX_plus_n ADC_A_IXH ADC_A_IXL ADC_A_IX_plus_n SUB_IXH SUB_IXL SUB_IX_plus_n SBC_IXH SBC_IXL
        SBC_IX_plus_n AND_IXH AND_IXL AND_IX_plus_n XOR_IXH XOR_IXL XOR_IX_plus_n OR_IXH OR_IXL OR_IX_plus_n CP_IXH CP_IXL CP_IX_plus_n
        Prefix_DDCB Prefix_DD POP_IX EX_SP_IX PUSH_IX JP_IX DDED_Redirect LD_SP_IX DDFD_Redirect
        """;

    private const string PrefixFDNames = """
        ADD_IY_BC ADD_IY_DE LD_IY_nn LD_nn_IY INC_IY INC_IYH DEC_IYH LD_IYH_n ADD_IY_IY LD_IY_nn_FD_2A DEC_IY INC_IYL DEC_IYL LD_IYL_n
        INC_IY_plus_d DEC_IY_plus_d LD_IY_plus_d_n ADD_IY_SP LD_B_IYH LD_B_IYL LD_B_IY_plus_d LD_C_IYH LD_C_IYL LD_C_IY_plus_d
        LD_D_IYH LD_D_IYL LD_D_IY_plus_d LD_E_IYH LD_E_IYL LD_E_IY_plus_d LD_IYH_B LD_IYH_C LD_IYH_D LD_IYH_E LD_IYH_IYH LD_IYH_IYL
        LD_H_IY_plus_d LD_IYH_A LD_IYL_B LD_IYL_C LD_IYL_D LD_IYL_E LD_IYL_IYH LD_IYL_IYL LD_L_IY_plus_d LD_IYL_A LD_IY_plus_d_B
        LD_IY_plus_d_C LD_IY_plus_d_D LD_IY_plus_d_E LD_IY_plus_d_H LD_IY_plus_d_L LD_IY_plus_d_A LD_A_IYH LD_A_IYL LD_A_IY_plus_d
        ADD_A_IYH ADD_A_IYL ADD_A_IY_plus_n ADC_A_IYH ADC_A_IYL ADC_A_IY_plus_n SUB_IYH SUB_IYL SUB_IY_plus_n SBC_IYH SBC_IYL
        SBC_IY_plus_n AND_IYH AND_IYL AND_IY_plus_n XOR_IYH XOR_IYL XOR_IY_plus_n OR_IYH OR_IYL OR_IY_plus_n CP_IYH CP_IYL CP_IY_plus_n
        Prefix_FDCB FDDD_Redirect POP_IY EX_SP_IY PUSH_IY JP_IY FDED_Redirect LD_SP_IY Prefix_FD
        """;

    private static readonly string[] RegisterNames = ["B", "C", "D", "E", "H", "L", "HL", "A"];

    private static readonly string[] RotationNames = ["RLC", "RRC", "RL", "RR", "SLA", "SRA", "SLL", "SRL"];

    private static readonly string[] ArithmeticNames = ["ADD_A_", "ADC_A_", "SUB_", "SBC_", "AND_", "XOR_", "OR_", "CP_"];

    private static readonly string[] BitInstructionNames = ["BIT", "RES", "SET"];

    /// <summary>
    /// The handler of each step number.
    /// </summary>
    private static readonly MethodInfo[] StepMethods;

    private delegate int StepHandler<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct;

    /// <summary>
    /// The handlers made for one bus handler type, by step number.
    /// </summary>
    private static class StepHandlers<THandler> where THandler : IZ80BusHandler, allows ref struct
    {
        internal static readonly StepHandler<THandler>[] Handlers =
            Array.ConvertAll(StepMethods, method => method.MakeGenericMethod(typeof(THandler)).CreateDelegate<StepHandler<THandler>>());
    }

    /// <summary>
    /// Fills the step tables from the handler names: each table maps an opcode to a step number,
    /// and each step number to the handler of that name.
    /// </summary>
    static Z80InstructionEmulator()
    {
        var methods = typeof(Z80InstructionEmulator).GetMethods(BindingFlags.NonPublic | BindingFlags.Static).Where(method => method.IsGenericMethodDefinition).ToDictionary(method => method.Name);
        var steps = new List<MethodInfo>();
        var stepNumbers = new Dictionary<string, ushort>();

        ushort Step(string name)
        {
            if (!stepNumbers.TryGetValue(name, out var step))
            {
                step = (ushort)steps.Count;
                stepNumbers.Add(name, step);
                steps.Add(methods[name]);
            }

            return step;
        }

        ushort[] Table(Func<int, string> name) => Enumerable.Range(0, 256).Select(opcode => Step(name(opcode))).ToArray();

        string[] Names(string names) => names.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);

        // The DD and FD tables: NAME_DD_nn where the unprefixed handler NAME has a DD copy, else
        // the next name of the list.
        ushort[] IndexRegisterTable(string[] noPrefixNames, string names)
        {
            var others = new Queue<string>(Names(names));
            return Table(opcode => methods.ContainsKey($"{noPrefixNames[opcode]}_DD_{opcode:X2}") ? $"{noPrefixNames[opcode]}_DD_{opcode:X2}" : others.Dequeue());
        }

        foreach (var name in FixedSteps)
        {
            Step(name);
        }

        var noPrefix = Names(NoPrefixNames);
        var noPrefixNames = Enumerable.Range(0, 256).Select(opcode => opcode switch
        {
            < 0x40 => noPrefix[opcode],
            0x76 => nameof(HALT),
            < 0x80 => $"LD_{RegisterNames[(opcode >> 3) & 7]}_{RegisterNames[opcode & 7]}",
            < 0xC0 => ArithmeticNames[(opcode >> 3) & 7] + RegisterNames[opcode & 7],
            _ => noPrefix[opcode - 0x80],
        }).ToArray();
        OpcodeStepTableNoPrefix = Table(opcode => noPrefixNames[opcode]);

        OpcodeStepTablePrefixCB = Table(opcode => opcode < 0x40
            ? $"{RotationNames[opcode >> 3]}_{RegisterNames[opcode & 7]}"
            : $"{BitInstructionNames[(opcode >> 6) - 1]}_0x{(opcode >> 3) & 7:X2}_{RegisterNames[opcode & 7]}");

        var prefixED = Names(PrefixEDNames);
        OpcodeStepTablePrefixED = Table(opcode => opcode is >= 0x40 and < 0x80 ? prefixED[opcode - 0x40] : opcode is >= 0xA0 and < 0xC0 ? prefixED[opcode - 0x60] : nameof(NOP_DD_00));

        OpcodeStepTablePrefixDD = IndexRegisterTable(noPrefixNames, PrefixDDNames);
        OpcodeStepTablePrefixFD = IndexRegisterTable(noPrefixNames, PrefixFDNames);

        // DD CB d op and FD CB d op: the register copies of the undocumented forms end in the
        // register's name, and (IX+d) alone has no suffix; BIT has only the (IX+d) form.
        OpcodeStepTableDDCB = Table(opcode => IndexedBitName("IX", opcode));
        OpcodeStepTableFDCB = Table(opcode => IndexedBitName("IY", opcode));

        // IM 0 runs as IM 1: the bus is taken to hold 0xFF, RST 38h, as on machines that leave it
        // floating.
        InterruptModeStepTable = [Step(nameof(Interrupt_Mode_1)), Step(nameof(Interrupt_Mode_1)), Step(nameof(Interrupt_Mode_2))];

        StepMethods = steps.ToArray();
    }

    private static string IndexedBitName(string indexRegister, int opcode)
    {
        var register = (opcode & 7) == 6 ? string.Empty : $"_{RegisterNames[opcode & 7]}";
        return opcode switch
        {
            < 0x40 => $"{RotationNames[opcode >> 3]}_{indexRegister}_plus_d{register}",
            < 0x80 => $"BIT_0x{(opcode >> 3) & 7:X2}_{indexRegister}_plus_d",
            _ => $"{BitInstructionNames[(opcode >> 6) - 1]}_0x{(opcode >> 3) & 7:X2}_{indexRegister}_plus_d{register}",
        };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int ExecuteDecodedInstruction<THandler>(ushort step, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        return StepHandlers<THandler>.Handlers[step](this, ref handler);
    }

    /// <summary>
    /// Step 0, the opcode read (M1): 4 T-states at PC, PC and the low 7 bits of R step on, and the
    /// handler the current table holds for the byte read runs on.
    /// </summary>
    private static int OpcodeRead<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        handler.OnActionRequired(ActionRequired.OpcodeRead, emulator.address, emulator.data);
        emulator.PC++;
        emulator.address = emulator.IR;
        emulator.R = (byte)(emulator.R & 0x80 | (emulator.R + 1) & 0x7F);

        return 4 + emulator.ExecuteDecodedInstruction(emulator.opcodeStepTable[emulator.data], ref handler);
    }

    private static int Prefix_DDCB<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableDDCB;
        return DisplacementAndOpcodeRead(emulator, ref handler);
    }

    private static int Prefix_FDCB<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableFDCB;
        return DisplacementAndOpcodeRead(emulator, ref handler);
    }

    /// <summary>
    /// After DD CB or FD CB: the displacement goes to latch, where the handlers take it from, and
    /// the opcode is read as data (no M1, R unchanged). The two reads and the 2 T-states before the
    /// handler's own cycles cost 6 T-states. The handlers do not put back the unprefixed table, so
    /// this does.
    /// </summary>
    private static int DisplacementAndOpcodeRead<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.latch = emulator.data;
        emulator.PC++;

        emulator.address = emulator.PC;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.PC++;

        var step = emulator.opcodeStepTable[emulator.data];
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        return 6 + emulator.ExecuteDecodedInstruction(step, ref handler);
    }

    /// <summary>
    /// Restores the processor state written by Serialize.
    /// </summary>
    /// <param name="source">The source span.</param>
    /// <exception cref="System.ArgumentException">The source span is too small or names no step table.</exception>
    public unsafe void Restore(ReadOnlySpan<byte> source)
    {
        if (source.Length < SerializedSize)
        {
            throw new ArgumentException("The source span is too small.", nameof(source));
        }

        opcodeStepTable = source[0] switch
        {
            0 => OpcodeStepTableNoPrefix,
            1 => OpcodeStepTablePrefixCB,
            2 => OpcodeStepTablePrefixDD,
            3 => OpcodeStepTablePrefixED,
            4 => OpcodeStepTablePrefixFD,
            5 => OpcodeStepTableDDCB,
            6 => OpcodeStepTableFDCB,
            _ => throw new ArgumentException("Unknown opcode step table.", nameof(source)),
        };

        fixed (byte* destination = &F)
        {
            source.Slice(1, 40).CopyTo(new Span<byte>(destination, 40));
        }
    }
}
