/*
 * Builds the Z80 opcode definitions once, when the class is first used, from the text table.
 * ReadOpcodeTable splits each row into columns. Expand turns every operand-set placeholder into
 * one concrete operand list per value, together with that set's code. CreateDefinition then packs
 * the codes into bytes through ReadBits and describes each operand through CreateParameter.
 * Afterwards DD, FD and ED prefixed byte forms are added as alternatives of the instructions they
 * leave unchanged, and the list is sorted for the resolver. OperandSets, the running key and the
 * set of taken prefix pairs are the state these steps share.
 */
using System.Globalization;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    // Declared before OpcodeDefinitions, whose initializer reads it.
    private static readonly Dictionary<string, (char Letter, string[] Values)> OperandSets = new()
    {
        ["r"] = ('r', ["B", "C", "D", "E", "H", "L", "", "A"]),
        ["r'"] = ('s', ["B", "C", "D", "E", "H", "L", "", "A"]),
        ["rx"] = ('r', ["B", "C", "D", "E", "IXH", "IXL", "", "A"]),
        ["rx'"] = ('s', ["B", "C", "D", "E", "IXH", "IXL", "", "A"]),
        ["ry"] = ('r', ["B", "C", "D", "E", "IYH", "IYL", "", "A"]),
        ["ry'"] = ('s', ["B", "C", "D", "E", "IYH", "IYL", "", "A"]),
        ["b"] = ('b', ["0", "1", "2", "3", "4", "5", "6", "7"]),
        ["cc"] = ('c', ["NZ", "Z", "NC", "C", "PO", "PE", "P", "M"]),
        ["jj"] = ('c', ["NZ", "Z", "NC", "C"]),
        ["ss"] = ('p', ["BC", "DE", "HL", "SP"]),
        ["qq"] = ('p', ["BC", "DE", "HL", "AF"]),
        ["px"] = ('p', ["BC", "DE", "IX", "SP"]),
        ["py"] = ('p', ["BC", "DE", "IY", "SP"]),
        ["t"] = ('t', ["00h", "08h", "10h", "18h", "20h", "28h", "30h", "38h"]),
    };

    /// <summary>
    /// Every Z80 instruction, documented and undocumented, read once from <see cref="OpcodeTable"/>.
    /// Keys run from 0 over the definitions and their alternatives. Within one name, definitions
    /// whose operands are all registers, conditions or fixed values come before those that take a
    /// number, label or (nn), so a parsed "LD A,(HL)" or "IN A,(C)" is not taken as a label operand.
    /// </summary>
    public static IReadOnlyList<OpcodeDefinition> OpcodeDefinitions { get; } = ReadOpcodeTable();

    /// <summary>
    /// One row per instruction form: "NAME operands | bytes | T-states | alternative bytes, ...".
    /// Bytes are hex, the operand placeholders n, nn (little-endian), d and e, or eight bits where
    /// letters take the code of an operand set: r and r' (B C D E H L A as 0-5,7), rx/ry (the same
    /// with IXH IXL / IYH IYL), b (bit 0-7), cc (NZ Z NC C PO PE P M), jj (NZ Z NC C), ss (BC DE HL
    /// SP), qq (BC DE HL AF), px/py (BC DE IX/IY SP) and t (the restart addresses). A row expands
    /// to one definition per code; a DD/FD row keeps only the forms that name IX or IY. T-states
    /// "a/b": a when a condition fails or a block instruction ends, b when it jumps or repeats.
    /// </summary>
    private const string OpcodeTable = """
        NOP            | 00                  | 4
        HALT           | 76                  | 4
        DI             | F3                  | 4
        EI             | FB                  | 4
        DAA            | 27                  | 4
        CPL            | 2F                  | 4
        CCF            | 3F                  | 4
        SCF            | 37                  | 4
        NEG            | ED 44               | 8     | ED 4C, ED 54, ED 5C, ED 64, ED 6C, ED 74, ED 7C
        IM 0           | ED 46               | 8     | ED 66, ED 4E, ED 6E
        IM 1           | ED 56               | 8     | ED 76
        IM 2           | ED 5E               | 8     | ED 7E
        LD r,r'        | 01rrrsss            | 4
        LD r,n         | 00rrr110 n          | 7
        LD r,(HL)      | 01rrr110            | 7
        LD r,(IX+d)    | DD 01rrr110 d       | 19
        LD r,(IY+d)    | FD 01rrr110 d       | 19
        LD (HL),r      | 01110rrr            | 7
        LD (IX+d),r    | DD 01110rrr d       | 19
        LD (IY+d),r    | FD 01110rrr d       | 19
        LD (HL),n      | 36 n                | 10
        LD (IX+d),n    | DD 36 d n           | 19
        LD (IY+d),n    | FD 36 d n           | 19
        LD A,(BC)      | 0A                  | 7
        LD A,(DE)      | 1A                  | 7
        LD A,(nn)      | 3A nn               | 13
        LD (BC),A      | 02                  | 7
        LD (DE),A      | 12                  | 7
        LD (nn),A      | 32 nn               | 13
        LD A,I         | ED 57               | 9
        LD A,R         | ED 5F               | 9
        LD I,A         | ED 47               | 9
        LD R,A         | ED 4F               | 9
        LD rx,rx'      | DD 01rrrsss         | 8
        LD ry,ry'      | FD 01rrrsss         | 8
        LD rx,n        | DD 00rrr110 n       | 11
        LD ry,n        | FD 00rrr110 n       | 11
        LD ss,nn       | 00pp0001 nn         | 10
        LD IX,nn       | DD 21 nn            | 14
        LD IY,nn       | FD 21 nn            | 14
        LD HL,(nn)     | 2A nn               | 16
        LD ss,(nn)     | ED 01pp1011 nn      | 20
        LD IX,(nn)     | DD 2A nn            | 20
        LD IY,(nn)     | FD 2A nn            | 20
        LD (nn),HL     | 22 nn               | 16
        LD (nn),ss     | ED 01pp0011 nn      | 20
        LD (nn),IX     | DD 22 nn            | 20
        LD (nn),IY     | FD 22 nn            | 20
        LD SP,HL       | F9                  | 6
        LD SP,IX       | DD F9               | 10
        LD SP,IY       | FD F9               | 10
        PUSH qq        | 11pp0101            | 11
        PUSH IX        | DD E5               | 15
        PUSH IY        | FD E5               | 15
        POP qq         | 11pp0001            | 10
        POP IX         | DD E1               | 14
        POP IY         | FD E1               | 14
        EX DE,HL       | EB                  | 4
        EX AF,AF'      | 08                  | 4
        EXX            | D9                  | 4
        EX (SP),HL     | E3                  | 19
        EX (SP),IX     | DD E3               | 23
        EX (SP),IY     | FD E3               | 23
        LDI            | ED A0               | 16
        LDIR           | ED B0               | 16/21
        LDD            | ED A8               | 16
        LDDR           | ED B8               | 16/21
        CPI            | ED A1               | 16
        CPIR           | ED B1               | 16/21
        CPD            | ED A9               | 16
        CPDR           | ED B9               | 16/21
        ADD A,r        | 10000rrr            | 4
        ADD A,n        | C6 n                | 7
        ADD A,(HL)     | 86                  | 7
        ADD A,(IX+d)   | DD 86 d             | 19
        ADD A,(IY+d)   | FD 86 d             | 19
        ADD A,rx       | DD 10000rrr         | 8
        ADD A,ry       | FD 10000rrr         | 8
        ADC A,r        | 10001rrr            | 4
        ADC A,n        | CE n                | 7
        ADC A,(HL)     | 8E                  | 7
        ADC A,(IX+d)   | DD 8E d             | 19
        ADC A,(IY+d)   | FD 8E d             | 19
        ADC A,rx       | DD 10001rrr         | 8
        ADC A,ry       | FD 10001rrr         | 8
        SUB r          | 10010rrr            | 4
        SUB n          | D6 n                | 7
        SUB (HL)       | 96                  | 7
        SUB (IX+d)     | DD 96 d             | 19
        SUB (IY+d)     | FD 96 d             | 19
        SUB rx         | DD 10010rrr         | 8
        SUB ry         | FD 10010rrr         | 8
        SBC A,r        | 10011rrr            | 4
        SBC A,n        | DE n                | 7
        SBC A,(HL)     | 9E                  | 7
        SBC A,(IX+d)   | DD 9E d             | 19
        SBC A,(IY+d)   | FD 9E d             | 19
        SBC A,rx       | DD 10011rrr         | 8
        SBC A,ry       | FD 10011rrr         | 8
        AND r          | 10100rrr            | 4
        AND n          | E6 n                | 7
        AND (HL)       | A6                  | 7
        AND (IX+d)     | DD A6 d             | 19
        AND (IY+d)     | FD A6 d             | 19
        AND rx         | DD 10100rrr         | 8
        AND ry         | FD 10100rrr         | 8
        XOR r          | 10101rrr            | 4
        XOR n          | EE n                | 7
        XOR (HL)       | AE                  | 7
        XOR (IX+d)     | DD AE d             | 19
        XOR (IY+d)     | FD AE d             | 19
        XOR rx         | DD 10101rrr         | 8
        XOR ry         | FD 10101rrr         | 8
        OR r           | 10110rrr            | 4
        OR n           | F6 n                | 7
        OR (HL)        | B6                  | 7
        OR (IX+d)      | DD B6 d             | 19
        OR (IY+d)      | FD B6 d             | 19
        OR rx          | DD 10110rrr         | 8
        OR ry          | FD 10110rrr         | 8
        CP r           | 10111rrr            | 4
        CP n           | FE n                | 7
        CP (HL)        | BE                  | 7
        CP (IX+d)      | DD BE d             | 19
        CP (IY+d)      | FD BE d             | 19
        CP rx          | DD 10111rrr         | 8
        CP ry          | FD 10111rrr         | 8
        INC r          | 00rrr100            | 4
        INC (HL)       | 34                  | 11
        INC (IX+d)     | DD 34 d             | 23
        INC (IY+d)     | FD 34 d             | 23
        INC rx         | DD 00rrr100         | 8
        INC ry         | FD 00rrr100         | 8
        DEC r          | 00rrr101            | 4
        DEC (HL)       | 35                  | 11
        DEC (IX+d)     | DD 35 d             | 23
        DEC (IY+d)     | FD 35 d             | 23
        DEC rx         | DD 00rrr101         | 8
        DEC ry         | FD 00rrr101         | 8
        ADD HL,ss      | 00pp1001            | 11
        ADC HL,ss      | ED 01pp1010         | 15
        SBC HL,ss      | ED 01pp0010         | 15
        ADD IX,px      | DD 00pp1001         | 15
        ADD IY,py      | FD 00pp1001         | 15
        INC ss         | 00pp0011            | 6
        INC IX         | DD 23               | 10
        INC IY         | FD 23               | 10
        DEC ss         | 00pp1011            | 6
        DEC IX         | DD 2B               | 10
        DEC IY         | FD 2B               | 10
        RLCA           | 07                  | 4
        RLA            | 17                  | 4
        RRCA           | 0F                  | 4
        RRA            | 1F                  | 4
        RLD            | ED 6F               | 18
        RRD            | ED 67               | 18
        RLC r          | CB 00000rrr         | 8
        RLC (HL)       | CB 06               | 15
        RLC (IX+d)     | DD CB d 06          | 23
        RLC (IY+d)     | FD CB d 06          | 23
        RLC (IX+d),r   | DD CB d 00000rrr    | 23
        RLC (IY+d),r   | FD CB d 00000rrr    | 23
        RRC r          | CB 00001rrr         | 8
        RRC (HL)       | CB 0E               | 15
        RRC (IX+d)     | DD CB d 0E          | 23
        RRC (IY+d)     | FD CB d 0E          | 23
        RRC (IX+d),r   | DD CB d 00001rrr    | 23
        RRC (IY+d),r   | FD CB d 00001rrr    | 23
        RL r           | CB 00010rrr         | 8
        RL (HL)        | CB 16               | 15
        RL (IX+d)      | DD CB d 16          | 23
        RL (IY+d)      | FD CB d 16          | 23
        RL (IX+d),r    | DD CB d 00010rrr    | 23
        RL (IY+d),r    | FD CB d 00010rrr    | 23
        RR r           | CB 00011rrr         | 8
        RR (HL)        | CB 1E               | 15
        RR (IX+d)      | DD CB d 1E          | 23
        RR (IY+d)      | FD CB d 1E          | 23
        RR (IX+d),r    | DD CB d 00011rrr    | 23
        RR (IY+d),r    | FD CB d 00011rrr    | 23
        SLA r          | CB 00100rrr         | 8
        SLA (HL)       | CB 26               | 15
        SLA (IX+d)     | DD CB d 26          | 23
        SLA (IY+d)     | FD CB d 26          | 23
        SLA (IX+d),r   | DD CB d 00100rrr    | 23
        SLA (IY+d),r   | FD CB d 00100rrr    | 23
        SRA r          | CB 00101rrr         | 8
        SRA (HL)       | CB 2E               | 15
        SRA (IX+d)     | DD CB d 2E          | 23
        SRA (IY+d)     | FD CB d 2E          | 23
        SRA (IX+d),r   | DD CB d 00101rrr    | 23
        SRA (IY+d),r   | FD CB d 00101rrr    | 23
        SLL r          | CB 00110rrr         | 8
        SLL (HL)       | CB 36               | 15
        SLL (IX+d)     | DD CB d 36          | 23
        SLL (IY+d)     | FD CB d 36          | 23
        SLL (IX+d),r   | DD CB d 00110rrr    | 23
        SLL (IY+d),r   | FD CB d 00110rrr    | 23
        SRL r          | CB 00111rrr         | 8
        SRL (HL)       | CB 3E               | 15
        SRL (IX+d)     | DD CB d 3E          | 23
        SRL (IY+d)     | FD CB d 3E          | 23
        SRL (IX+d),r   | DD CB d 00111rrr    | 23
        SRL (IY+d),r   | FD CB d 00111rrr    | 23
        BIT b,r        | CB 01bbbrrr         | 8
        BIT b,(HL)     | CB 01bbb110         | 12
        BIT b,(IX+d)   | DD CB d 01bbb110    | 20    | DD CB d 01bbb000, DD CB d 01bbb001, DD CB d 01bbb010, DD CB d 01bbb011, DD CB d 01bbb100, DD CB d 01bbb101, DD CB d 01bbb111
        BIT b,(IY+d)   | FD CB d 01bbb110    | 20    | FD CB d 01bbb000, FD CB d 01bbb001, FD CB d 01bbb010, FD CB d 01bbb011, FD CB d 01bbb100, FD CB d 01bbb101, FD CB d 01bbb111
        RES b,r        | CB 10bbbrrr         | 8
        RES b,(HL)     | CB 10bbb110         | 15
        RES b,(IX+d)   | DD CB d 10bbb110    | 23
        RES b,(IY+d)   | FD CB d 10bbb110    | 23
        RES b,(IX+d),r | DD CB d 10bbbrrr    | 23
        RES b,(IY+d),r | FD CB d 10bbbrrr    | 23
        SET b,r        | CB 11bbbrrr         | 8
        SET b,(HL)     | CB 11bbb110         | 15
        SET b,(IX+d)   | DD CB d 11bbb110    | 23
        SET b,(IY+d)   | FD CB d 11bbb110    | 23
        SET b,(IX+d),r | DD CB d 11bbbrrr    | 23
        SET b,(IY+d),r | FD CB d 11bbbrrr    | 23
        JP nn          | C3 nn               | 10
        JP cc,nn       | 11ccc010 nn         | 10
        JP (HL)        | E9                  | 4
        JP (IX)        | DD E9               | 8
        JP (IY)        | FD E9               | 8
        JR e           | 18 e                | 12
        JR jj,e        | 001cc000 e          | 7/12
        DJNZ e         | 10 e                | 8/13
        CALL nn        | CD nn               | 17
        CALL cc,nn     | 11ccc100 nn         | 10/17
        RET            | C9                  | 10
        RET cc         | 11ccc000            | 5/11
        RETI           | ED 4D               | 14
        RETN           | ED 45               | 14    | ED 55, ED 5D, ED 65, ED 6D, ED 75, ED 7D
        RST t          | 11ttt111            | 11
        IN r,(C)       | ED 01rrr000         | 12
        IN (C)         | ED 70               | 12
        IN A,(n)       | DB n                | 11
        INI            | ED A2               | 16
        INIR           | ED B2               | 16/21
        IND            | ED AA               | 16
        INDR           | ED BA               | 16/21
        OUT (C),r      | ED 01rrr001         | 12
        OUT (C),0      | ED 71               | 12
        OUT (n),A      | D3 n                | 11
        OUTI           | ED A3               | 16
        OTIR           | ED B3               | 16/21
        OUTD           | ED AB               | 16
        OTDR           | ED BB               | 16/21
        """;

    /// <summary>
    /// Builds the definitions in three passes: table rows with their alternatives, then prefixed
    /// forms added as alternatives, then the stable sort at the end, which keeps table order among
    /// definitions with equal counts.
    /// </summary>
    private static IReadOnlyList<OpcodeDefinition> ReadOpcodeTable()
    {
        var definitions = new List<OpcodeDefinition>();
        // One counter for all keys; every main form, table alternative and prefixed form takes the
        // next value.
        ushort key = 0;
        // TrimEntries removes a trailing '\r' and surrounding spaces, and RemoveEmptyEntries skips
        // blank lines, so rows may be indented or separated by empty lines.
        foreach (var row in OpcodeTable.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
        {
            // Columns are name with operands, main bytes, T-states and, on some rows only, the
            // comma-separated alternative byte forms; a row without a fourth column gets no
            // alternatives.
            var columns = row.Split('|', StringSplitOptions.TrimEntries);
            // Splits at the first space only, so "LD r,(IX+d)" gives "LD" and "r,(IX+d)"; operands
            // therefore must not contain spaces, and "NOP" yields a single element.
            var nameAndOperands = columns[0].Split(' ', 2);
            // "EX AF,AF'" gives AF and AF', which are not set names and stay literal.
            var operands = nameAndOperands.Length > 1 ? nameAndOperands[1].Split(',') : [];
            // "16/21" gives two T-state values and "4" gives one; CreateDefinition leaves the
            // second count null then.
            var tStates = columns[2].Split('/');
            var alternatives = columns.Length > 3 ? columns[3].Split(',', StringSplitOptions.TrimEntries) : [];

            // A row without operand sets yields one combination with empty codes; "LD r,r'" yields
            // 49, one for each pair of the seven registers.
            foreach (var (concreteOperands, codes) in Expand(operands))
            {
                // An index prefix only changes instructions that use IX or IY.
                if (columns[1].StartsWith("DD") || columns[1].StartsWith("FD"))
                {
                    // "LD rx,rx'" expands to 49 pairs; the 25 built only from B, C, D, E and A are
                    // skipped, and 24 remain. "ADD A,rx" keeps just IXH and IXL. Rows such as "LD
                    // r,(IX+d)" pass for every combination, because the fixed operand names IX.
                    if (!concreteOperands.Any(o => o.Contains("IX") || o.Contains("IY")))
                    {
                        // A skipped combination takes no key, since key++ runs only in the calls
                        // below.
                        continue;
                    }
                }

                // Alternatives share the main form's name, operands, set codes and T-states but
                // use their own byte string, so parameter offsets come from where the placeholders
                // sit in that string; they carry no alternatives of their own.
                OpcodeDefinition Create(string bytes) =>
                    CreateDefinition(nameAndOperands[0], concreteOperands, bytes, codes, key++, tStates,
                                     []);

                // C# evaluates arguments left to right, so the main form's key++ runs before the
                // alternatives are created. NOP to SCF take keys 0 to 7, NEG takes 8 and its seven
                // ED alternatives take 9 to 15, and IM 0 continues at 16.
                var main = CreateDefinition(nameAndOperands[0], concreteOperands, columns[1], codes, key++, tStates,
                                            alternatives.Select(Create).ToArray());
                // Only main forms enter the list; their alternatives are reached through them.
                definitions.Add(main);
            }
        }

        // A DD or FD prefix before an instruction it does not change runs that instruction 4 T-states
        // later, and ED before a byte it does not define is an 8 T-state NOP: these byte forms are
        // alternatives of the plain instruction.
        var forms = definitions.SelectMany(d => d.DefinitionAndAlternatives).Where(d => d.Length > 1)
                               .Select(d => (d.InstructionTemplate[0], d.InstructionTemplate[1])).ToHashSet();

        // Returns the form with the prefix before the template, or null when the (prefix, first
        // byte) pair already belongs to some form. Add also records the pair, so each pair is
        // given out at most once. Parameters move one byte right and both T-state counts rise by
        // 4; a null second count or offset stays null. Example: LD B,n (06 n) gains DD 06 n, with
        // n moving from offset 1 to 2 and 7 T-states becoming 11. LD B,H (44) gains no DD form,
        // because DD 44 is LD B,IXH.
        OpcodeDefinition? Prefixed(OpcodeDefinition definition, byte prefix, byte?[] template) =>
            forms.Add((prefix, template[0]))
                ? new OpcodeDefinition(definition.Name, key++, [prefix, .. template], [], (byte)(definition.TStates1 + 4),
                                       (byte?)(definition.TStates2 + 4),
                                       definition.Parameters.Select(p => new Parameter(p.Type, p.Name, p.TemplateOffset + 1, p.Constant, p.Endian)).ToArray())
                : null;

        // Definitions starting with CB, DD, ED or FD are kept as they are. Every other definition
        // is rebuilt with the same key, template, T-states and parameters. Its alternatives become
        // the DD and FD forms that Prefixed accepts, plus, on NOP only, ED followed by each of the
        // 256 byte values not yet taken, at 8 T-states. Table alternatives appear only on DD, ED
        // and FD rows, so none is replaced here. Because forms grows as the Select runs, the
        // definition met first claims a pair.
        definitions = definitions.Select(d => d.InstructionTemplate[0] is 0xCB or 0xDD or 0xED or 0xFD
            ? d
            : new OpcodeDefinition(d.Name, d.Key, d.InstructionTemplate,
                                   [.. new byte[] { 0xDD, 0xFD }.Select(prefix => Prefixed(d, prefix, [.. d.InstructionTemplate])).OfType<OpcodeDefinition>(),
                                    .. (d.Name == "NOP" ? Enumerable.Range(0, 256).Select(b => Prefixed(d, 0xED, [(byte)b])).OfType<OpcodeDefinition>() : [])],
                                   d.TStates1, d.TStates2, [.. d.Parameters])).ToList();

        // The resolver takes the first definition that matches, and a number, label or (nn) slot
        // also matches a parsed register name, so definitions without such a slot go first.
        return definitions.OrderBy(d => d.Parameters.Count(p => p.Type is ParameterType.Byte or ParameterType.Word
                                                                 or ParameterType.Offset or ParameterType.Port
                                                                 or ParameterType.ValueAt))
                          .ToArray();
    }

    /// <summary>
    /// Yields the operands with each operand set replaced by one of its values, with the code of
    /// every set letter, for each combination of values.
    /// </summary>
    private static IEnumerable<(string[] Operands, Dictionary<char, int> Codes)> Expand(string[] operands)
    {
        // Starts from a single combination: the operands as written and no codes.
        IEnumerable<(string[] Operands, Dictionary<char, int> Codes)> expansions = [(operands, new Dictionary<char, int>())];
        // Each position naming a set multiplies the combinations by that set's non-empty values,
        // so the count is the product over the row's sets.
        for (var i = 0; i < operands.Length; i++)
        {
            // Literal operands such as A, (HL) or nn are not keys and stay as written.
            if (!OperandSets.TryGetValue(operands[i], out var set))
            {
                continue;
            }

            // The query below runs lazily after the loop has finished; the for variable i is one
            // shared variable that would read operands.Length by then, so its current value is
            // copied.
            var index = i;
            // The code is a value's position in the set, taken before empty entries are filtered
            // out. So in r, A keeps code 7, and the empty slot at 6, which the bit patterns use
            // for (HL), yields no combination.
            expansions = expansions.SelectMany(expansion => set.Values
                .Select((value, code) => (value, code))
                .Where(v => v.value.Length > 0)
                .Select(v =>
                {
                    // Each combination gets its own operand array and codes dictionary, so filling
                    // one position never alters another combination.
                    var expanded = (string[])expansion.Operands.Clone();
                    expanded[index] = v.value;
                    // The set's letter maps to the code; r and r' use the letters r and s, so "LD
                    // B,A" carries r=0 and s=7 at once.
                    return (expanded, new Dictionary<char, int>(expansion.Codes) { [set.Letter] = v.code });
                }));
        }

        // Returned unevaluated; ReadOpcodeTable enumerates it once per row.
        return expansions;
    }

    /// <summary>
    /// Turns one byte string into a template of fixed bytes and null slots, and builds the
    /// parameters against the slot positions.
    /// </summary>
    private static OpcodeDefinition CreateDefinition(string name, string[] operands, string bytes,
                                                     Dictionary<char, int> codes, ushort key, string[] tStates,
                                                     OpcodeDefinition[] alternatives)
    {
        // A null entry marks a byte filled from an operand at assembly.
        var template = new List<byte?>();
        // Maps each placeholder token to its first template index; "DD 36 d n" gives d at 2 and n
        // at 3.
        var offsets = new Dictionary<string, int>();
        foreach (var token in bytes.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            switch (token)
            {
                // This arm must stay above the two-character arm, because "nn" is two characters
                // long and would otherwise be parsed as hex.
                case "n" or "nn" or "d" or "e":
                    offsets[token] = template.Count;
                    // nn takes two slots for its 16-bit value; the other placeholders take one.
                    template.AddRange(token == "nn" ? [null, null] : [null]);
                    break;
                case { Length: 2 }:
                    // A two-character token such as "ED" is one hex byte.
                    template.Add(byte.Parse(token, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    break;
                default:
                    // Anything else is an eight-character bit pattern whose letters take this
                    // combination's codes.
                    template.Add(ReadBits(token, codes));
                    break;
            }
        }

        // One parameter per concrete operand, in operand order; rows without operands get none.
        var parameters = operands.Select(operand => CreateParameter(name, operand, offsets)).ToArray();
        // Both T-state counts must parse as bytes; a row with a single count gets a null second
        // count.
        return new OpcodeDefinition(name, key, template, alternatives, byte.Parse(tStates[0], CultureInfo.InvariantCulture),
                                    tStates.Length > 1 ? byte.Parse(tStates[1], CultureInfo.InvariantCulture) : null,
                                    parameters);
    }

    /// <summary>
    /// Eight bits, most significant first; a run of one letter holds that set's code.
    /// </summary>
    private static byte ReadBits(string bits, Dictionary<char, int> codes)
    {
        // Bits are accumulated from the left.
        var value = 0;
        for (var i = 0; i < bits.Length; i++)
        {
            // A letter reads the bit of its set's code at the distance from this position to the
            // letter's last position. In "11ccc010" with Z (code 1), positions 2, 3 and 4 take
            // bits 2, 1 and 0, giving 11001010, 0xCA. A letter missing from codes makes the lookup
            // throw, so every letter needs an operand set in the row.
            var bit = bits[i] switch
            {
                '0' => 0,
                '1' => 1,
                var letter => (codes[letter] >> (bits.LastIndexOf(letter) - i)) & 1,
            };
            // Shifts each bit in, most significant first.
            value = (value << 1) | bit;
        }

        // Eight pattern characters fit a byte. Only as many low code bits as a letter run has are
        // read, and each set has no more values than its run can number.
        return (byte)value;
    }

    /// <summary>
    /// The arms are tried in order, so (n), (nn), (C) and the indexed forms must stay above the
    /// general parenthesized arm. "(C)" becomes a port in register C, while "(HL)", "(SP)" and the
    /// "(IX)" of "JP (IX)" become values at a register. Condition names count as conditions only
    /// for JP, JR, CALL and RET, so the first C of "IN C,(C)" stays a register. A placeholder
    /// absent from the byte string makes the offsets lookup throw.
    /// </summary>
    private static Parameter CreateParameter(string name, string operand, Dictionary<string, int> offsets) =>
        operand switch
        {
            "n" => new Parameter(ParameterType.Byte, null, offsets["n"], null, null),
            "nn" => new Parameter(ParameterType.Word, null, offsets["nn"], null, Endian.Little),
            "e" => new Parameter(ParameterType.Offset, null, offsets["e"], null, null),
            "(n)" => new Parameter(ParameterType.Port, null, offsets["n"], null, null),
            "(nn)" => new Parameter(ParameterType.ValueAt, null, offsets["nn"], null, Endian.Little),
            "(C)" => new Parameter(ParameterType.PortInRegister, "C", null, null, null),
            "(IX+d)" or "(IY+d)" => new Parameter(ParameterType.ValueAtRegisterWithOffset, operand[1..3], offsets["d"], null, null),
            ['(', .. var register, ')'] => new Parameter(ParameterType.ValueAtRegister, register, null, null, null),
            // Bit numbers and interrupt modes are bits; restart addresses and OUT (C),0's zero are
            // constant bytes.
            [>= '0' and <= '9', ..] when name is "BIT" or "RES" or "SET" or "IM" =>
                new Parameter(ParameterType.Bit, null, null, byte.Parse(operand, CultureInfo.InvariantCulture), null),
            [>= '0' and <= '9', ..] => new Parameter(ParameterType.ConstantByte, null, null, ReadConstant(operand), null),
            "NZ" or "Z" or "NC" or "C" or "PO" or "PE" or "P" or "M" when name is "JP" or "JR" or "CALL" or "RET" =>
                new Parameter(ParameterType.Condition, operand, null, null, null),
            _ => new Parameter(ParameterType.Register, operand, null, null, null),
        };

    /// <summary>
    /// Restart addresses such as "38h" are read as hex (56); plain digits, such as the "0" of OUT
    /// (C),0, are read as decimal.
    /// </summary>
    private static byte ReadConstant(string operand) =>
        operand.EndsWith('h')
            ? byte.Parse(operand[..^1], NumberStyles.HexNumber, CultureInfo.InvariantCulture)
            : byte.Parse(operand, CultureInfo.InvariantCulture);
}
