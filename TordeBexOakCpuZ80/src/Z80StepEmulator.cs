/*
 * Emulates a Z80 processor one bus step at a time, with the registers overlaid in an
 * explicit-layout object so each 16-bit pair and its two byte halves share storage.
 * ExecuteInstruction calls Step over and over and reports each step's required action to the
 * caller's callback. It stops when currentStep comes back to a boundary step: opcode fetch 0,
 * halted 8, or the start of an interrupt-mode entry. ExecuteOverlap is called at that point. A
 * pending overlap is held as a function pointer in overlapPipeline; the OverlapN functions apply
 * register and flag results and record in Q whether they rebuilt the flags.
 * SerializeOverlapPipeline and RestoreOverlapPipeline map that pointer to and from its index in
 * Overlaps, and HandleInterrupts redirects currentStep to an entry sequence chosen by im.
 */
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TordeBex.OakCpu.Z80;

[StructLayout(LayoutKind.Explicit)]
public sealed partial class Z80StepEmulator
{
    /// <summary>
    /// On a little-endian host the low byte of AF is F and the high byte is A, so writing either
    /// half changes AF and the reverse. For example, AF = 0x1234 gives A = 0x12 and F = 0x34. Every
    /// ushort/byte group below uses the same pairing.
    /// </summary>
    [FieldOffset(0), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort AF;
    [FieldOffset(0), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte F;
    [FieldOffset(1), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte A;
    /// <summary>
    /// BC, DE and HL follow the AF layout: C, E and L sit at the even offset as low bytes, and B, D
    /// and H are the high bytes.
    /// </summary>
    [FieldOffset(2), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort BC;
    [FieldOffset(2), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte C;
    [FieldOffset(3), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte B;
    [FieldOffset(4), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort DE;
    [FieldOffset(4), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte E;
    [FieldOffset(5), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte D;
    [FieldOffset(6), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort HL;
    [FieldOffset(6), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte L;
    [FieldOffset(7), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte H;
    [FieldOffset(8), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort IR;
    [FieldOffset(8), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte R;
    [FieldOffset(9), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte I;
    [FieldOffset(10), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort IX;
    [FieldOffset(10), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte IXL;
    [FieldOffset(11), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte IXH;
    [FieldOffset(12), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort IY;
    [FieldOffset(12), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte IYL;
    [FieldOffset(13), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte IYH;
    /// <summary>
    /// PCL and PCH give byte access to the same storage as PC, so the PC-- in ExecuteInstruction
    /// also changes them. For example, 0x1200 becomes 0x11FF, which changes PCH as well.
    /// </summary>
    [FieldOffset(14), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort PC;
    [FieldOffset(14), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte PCL;
    [FieldOffset(15), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte PCH;
    [FieldOffset(16), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort SP;
    [FieldOffset(16), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte SPL;
    [FieldOffset(17), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte SPH;
    /// <summary>
    /// Z here is the low byte of WZ and W is its high byte. This Z is a register byte, distinct
    /// from the zero flag, which is bit 6 of F.
    /// </summary>
    [FieldOffset(18), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort WZ;
    [FieldOffset(18), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte Z;
    [FieldOffset(19), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte W;
    /// <summary>
    /// Overlap4 swaps the whole Shadow_AF word with AF. The L/H byte views of the shadow pairs
    /// follow the same low/high order as the main pairs.
    /// </summary>
    [FieldOffset(20), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort Shadow_AF;
    [FieldOffset(20), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte Shadow_AFL;
    [FieldOffset(21), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte Shadow_AFH;
    [FieldOffset(22), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort Shadow_BC;
    [FieldOffset(22), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte Shadow_BCL;
    [FieldOffset(23), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte Shadow_BCH;
    [FieldOffset(24), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort Shadow_DE;
    [FieldOffset(24), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte Shadow_DEL;
    [FieldOffset(25), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte Shadow_DEH;
    [FieldOffset(26), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal ushort Shadow_HL;
    [FieldOffset(26), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte Shadow_HLL;
    [FieldOffset(27), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte Shadow_HLH;
    /// <summary>
    /// Every OverlapN sets Q. It gets the new F when the overlap rebuilt the flags and 0 when it
    /// left F alone. Overlap20 and Overlap23 read it back through Q ^ F to choose where flag bits 5
    /// and 3 come from.
    /// </summary>
    [FieldOffset(28), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte Q;
    /// <summary>
    /// Exposed read-only through Address.
    /// </summary>
    [FieldOffset(29)]
    private ushort address;
    /// <summary>
    /// The current bus step. Values 0, 8, 12, 17 and 30 are the boundary steps that
    /// IsInstructionBoundaryStart recognises, and ExecuteInstruction compares it against the step
    /// constants after every Step call.
    /// </summary>
    [FieldOffset(31)]
    private ushort currentStep;
    [FieldOffset(33)]
    private byte latch;
    /// <summary>
    /// HandleInterrupts uses im as an index into InterruptModeStepTable with no bounds check, so im
    /// must stay below that table's length.
    /// </summary>
    [FieldOffset(34), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal byte im;
    /// <summary>
    /// HandleInterrupts takes an interrupt only while both iff1 and interrupt are true.
    /// </summary>
    [FieldOffset(35), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal bool iff1;
    [FieldOffset(36), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal bool iff2;
    /// <summary>
    /// Overlap60 sets halted, and HandleInterrupts clears it when an interrupt is taken.
    /// </summary>
    [FieldOffset(37), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal bool halted;
    /// <summary>
    /// A pending interrupt request. HandleInterrupts ignores it while iff1 is false and does not
    /// clear it when the interrupt is taken.
    /// </summary>
    [FieldOffset(38), SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
    internal bool interrupt;
    /// <summary>
    /// Exposed for both reading and writing through Data.
    /// </summary>
    [FieldOffset(39)]
    private byte data;
    /// <summary>
    /// Stored as a byte and converted to Z80Pins on each read of Pins.
    /// </summary>
    [FieldOffset(40)]
    private byte pins;
    /// <summary>
    /// Registers, Flags and Interrupts each return one of these three helpers. The constructor
    /// creates all three once and passes this instance to each.
    /// </summary>
    [FieldOffset(48)]
    private readonly Z80StepRegisters registers;
    [FieldOffset(56)]
    private readonly Z80StepFlags flags;
    [FieldOffset(64)]
    private readonly Z80StepInterrupts interrupts;
    /// <summary>
    /// Set to OpcodeStepTableNoPrefix by the constructor. ExecuteInstruction compares it by
    /// reference with that table to tell whether a prefix table is selected.
    /// </summary>
    [FieldOffset(72)]
    private ushort[] opcodeStepTable;
    /// <summary>
    /// Null means no overlap is pending. Any non-null value must be one of the pointers in
    /// Overlaps, or SerializeOverlapPipeline throws.
    /// </summary>
    [FieldOffset(80)] 
    private unsafe delegate*<Z80StepEmulator, void> overlapPipeline; 
    
    /// <summary>
    /// Steps 0 to 2 are the opcode fetch. ExecuteInstruction treats step 1 specially to handle
    /// prefixes and rewinds, and treats step 2 as the point where the first step is done.
    /// </summary>
    private const ushort OpcodeReadStep0 = 0;
    private const ushort OpcodeReadStep1 = 1;
    private const ushort OpcodeReadStep2 = 2;
    /// <summary>
    /// Steps 8 to 10 are the halted sequence. When a later step lands on step 9, ExecuteInstruction
    /// rewinds to HaltedStep0 and returns.
    /// </summary>
    private const ushort HaltedStep0 = 8;
    private const ushort HaltedStep1 = 9;
    private const ushort HaltedStep2 = 10;
    /// <summary>
    /// Each interrupt-mode entry starts at one of these steps. They count as boundaries, and
    /// reaching Step0 + 1 of any of them clears isFirstStep, as step 2 of a fetch does.
    /// </summary>
    private const ushort IM0Step0 = 12;
    private const ushort IM1Step0 = 17;
    private const ushort IM2Step0 = 30;

    public const int SerializedSize = 43;
    
    /// <summary>
    /// An entry's position in this array is the value SerializeOverlapPipeline writes. Entries can
    /// only be appended; reordering or removing one makes a previously saved state restore the
    /// wrong function. Entry 0 is null, the value for no pending overlap, so OverlapN is at N + 1.
    /// </summary>
    private static readonly unsafe delegate*<Z80StepEmulator, void>[] Overlaps =
    [
        null,
        &Overlap0, &Overlap1, &Overlap2, &Overlap3, &Overlap4, &Overlap5, &Overlap6, &Overlap7, &Overlap8, &Overlap9,
        &Overlap10, &Overlap11, &Overlap12, &Overlap13, &Overlap14, &Overlap15, &Overlap16, &Overlap17, &Overlap18, &Overlap19,
        &Overlap20, &Overlap21, &Overlap22, &Overlap23, &Overlap24, &Overlap25, &Overlap26, &Overlap27, &Overlap28, &Overlap29,
        &Overlap30, &Overlap31, &Overlap32, &Overlap33, &Overlap34, &Overlap35, &Overlap36, &Overlap37, &Overlap38, &Overlap39,
        &Overlap40, &Overlap41, &Overlap42, &Overlap43, &Overlap44, &Overlap45, &Overlap46, &Overlap47, &Overlap48, &Overlap49,
        &Overlap50, &Overlap51, &Overlap52, &Overlap53, &Overlap54, &Overlap55, &Overlap56, &Overlap57, &Overlap58, &Overlap59,
        &Overlap60, &Overlap61, &Overlap62, &Overlap63, &Overlap64, &Overlap65, &Overlap66, &Overlap67, &Overlap68, &Overlap69,
        &Overlap70,
        &Overlap71, &Overlap72, &Overlap73, &Overlap74, &Overlap75, &Overlap76, &Overlap77, &Overlap78, &Overlap79, &Overlap80,
        &Overlap81, &Overlap82, &Overlap83, &Overlap84, &Overlap85, &Overlap86, &Overlap87, &Overlap88, &Overlap89, &Overlap90,
        &Overlap91, &Overlap92, &Overlap93, &Overlap94, &Overlap95, &Overlap96, &Overlap97, &Overlap98, &Overlap99, &Overlap100,
        &Overlap101, &Overlap102, &Overlap103, &Overlap104, &Overlap105, &Overlap106, &Overlap107, &Overlap108, &Overlap109, &Overlap110,
        &Overlap111, &Overlap112, &Overlap113, &Overlap114, &Overlap115, &Overlap116, &Overlap117, &Overlap118, &Overlap119, &Overlap120,
        &Overlap121, &Overlap122, &Overlap123, &Overlap124, &Overlap125, &Overlap126, &Overlap127, &Overlap128, &Overlap129, &Overlap130,
        &Overlap131, &Overlap132, &Overlap133, &Overlap134, &Overlap135, &Overlap136, &Overlap137, &Overlap138, &Overlap139, &Overlap140,
        &Overlap141, &Overlap142, &Overlap143, &Overlap144, &Overlap145, &Overlap146, &Overlap147, &Overlap148, &Overlap149, &Overlap150,
        &Overlap151, &Overlap152, &Overlap153, &Overlap154, &Overlap155, &Overlap156, &Overlap157, &Overlap158, &Overlap159, &Overlap160,
        &Overlap161, &Overlap162, &Overlap163, &Overlap164, &Overlap165, &Overlap166, &Overlap167, &Overlap168, &Overlap169, &Overlap170,
        &Overlap171, &Overlap172, &Overlap173, &Overlap174, &Overlap175, &Overlap176, &Overlap177, &Overlap178, &Overlap179, &Overlap180,
        &Overlap181, &Overlap182, &Overlap183, &Overlap184, &Overlap185, &Overlap186, &Overlap187, &Overlap188, &Overlap189, &Overlap190,
        &Overlap191, &Overlap192, &Overlap193, &Overlap194, &Overlap195, &Overlap196, &Overlap197, &Overlap198, &Overlap199, &Overlap200,
        &Overlap201, &Overlap202, &Overlap203, &Overlap204, &Overlap205, &Overlap206, &Overlap207, &Overlap208, &Overlap209, &Overlap210,
        &Overlap211, &Overlap212, &Overlap213, &Overlap214, &Overlap215, &Overlap216, &Overlap217, &Overlap218, &Overlap219, &Overlap220,
        &Overlap221, &Overlap222, &Overlap223, &Overlap224, &Overlap225, &Overlap226, &Overlap227, &Overlap228, &Overlap229, &Overlap230,
        &Overlap231, &Overlap232, &Overlap233, &Overlap234, &Overlap235, &Overlap236, &Overlap237, &Overlap238, &Overlap239, &Overlap240,
        &Overlap241, &Overlap242, &Overlap243, &Overlap244, &Overlap245, &Overlap246, &Overlap247, &Overlap248, &Overlap249, &Overlap250,
        &Overlap251, &Overlap252, &Overlap253, &Overlap254, &Overlap255, &Overlap256, &Overlap257, &Overlap258, &Overlap259, &Overlap260,
        &Overlap261, &Overlap262, &Overlap263, &Overlap264, &Overlap265, &Overlap266, &Overlap267, &Overlap268, &Overlap269, &Overlap270,
        &Overlap271, &Overlap272, &Overlap273, &Overlap274, &Overlap275, &Overlap276, &Overlap277, &Overlap278, &Overlap279, &Overlap280,
        &Overlap281, &Overlap282, &Overlap283, &Overlap284, &Overlap285, &Overlap286, &Overlap287, &Overlap288, &Overlap289, &Overlap290,
        &Overlap291, &Overlap292, &Overlap293, &Overlap294, &Overlap295, &Overlap296, &Overlap297, &Overlap298, &Overlap299, &Overlap300,
        &Overlap301, &Overlap302, &Overlap303, &Overlap304, &Overlap305, &Overlap306, &Overlap307, &Overlap308, &Overlap309, &Overlap310,
        &Overlap311, &Overlap312, &Overlap313, &Overlap314, &Overlap315, &Overlap316, &Overlap317, &Overlap318, &Overlap319, &Overlap320,
        &Overlap321, &Overlap322, &Overlap323, &Overlap324, &Overlap325, &Overlap326, &Overlap327, &Overlap328, &Overlap329, &Overlap330,
        &Overlap331, &Overlap332, &Overlap333, &Overlap334, &Overlap335, &Overlap336, &Overlap337, &Overlap338, &Overlap339, &Overlap340,
        &Overlap341, &Overlap342, &Overlap343, &Overlap344, &Overlap345, &Overlap346, &Overlap347, &Overlap348, &Overlap349, &Overlap350,
        &Overlap351, &Overlap352, &Overlap353, &Overlap354, &Overlap355, &Overlap356, &Overlap357, &Overlap358, &Overlap359, &Overlap360,
        &Overlap361, &Overlap362, &Overlap363, &Overlap364, &Overlap365, &Overlap366, &Overlap367, &Overlap368, &Overlap369, &Overlap370,
        &Overlap371, &Overlap372, &Overlap373, &Overlap374, &Overlap375, &Overlap376, &Overlap377, &Overlap378, &Overlap379, &Overlap380,
        &Overlap381, &Overlap382, &Overlap383, &Overlap384, &Overlap385, &Overlap386, &Overlap387, &Overlap388, &Overlap389, &Overlap390,
        &Overlap391, &Overlap392, &Overlap393, &Overlap394, &Overlap395, &Overlap396, &Overlap397, &Overlap398, &Overlap399, &Overlap400,
        &Overlap401, &Overlap402, &Overlap403, &Overlap404, &Overlap405, &Overlap406, &Overlap407, &Overlap408, &Overlap409, &Overlap410,
        &Overlap411, &Overlap412, &Overlap413, &Overlap414, &Overlap415, &Overlap416, &Overlap417, &Overlap418, &Overlap419, &Overlap420,
        &Overlap421, &Overlap422, &Overlap423, &Overlap424, &Overlap425, &Overlap426, &Overlap427, &Overlap428, &Overlap429, &Overlap430,
        &Overlap431, &Overlap432, &Overlap433, &Overlap434, &Overlap435, &Overlap436, &Overlap437, &Overlap438, &Overlap439, &Overlap440,
        &Overlap441, &Overlap442, &Overlap443, &Overlap444, &Overlap445, &Overlap446, &Overlap447, &Overlap448, &Overlap449, &Overlap450,
        &Overlap451, &Overlap452, &Overlap453, &Overlap454, &Overlap455, &Overlap456, &Overlap457, &Overlap458, &Overlap459, &Overlap460,
        &Overlap461, &Overlap462, &Overlap463, &Overlap464, &Overlap465, &Overlap466, &Overlap467, &Overlap468, &Overlap469, &Overlap470,
        &Overlap471, &Overlap472, &Overlap473, &Overlap474, &Overlap475, &Overlap476, &Overlap477, &Overlap478, &Overlap479, &Overlap480,
        &Overlap481, &Overlap482, &Overlap483, &Overlap484, &Overlap485, &Overlap486, &Overlap487, &Overlap488, &Overlap489, &Overlap490,
        &Overlap491, &Overlap492, &Overlap493, &Overlap494, &Overlap495, &Overlap496, &Overlap497, &Overlap498, &Overlap499, &Overlap500,
        &Overlap501, &Overlap502, &Overlap503, &Overlap504, &Overlap505, &Overlap506, &Overlap507, &Overlap508, &Overlap509, &Overlap510,
        &Overlap511, &Overlap512, &Overlap513, &Overlap514, &Overlap515, &Overlap516, &Overlap517, &Overlap518, &Overlap519, &Overlap520,
        &Overlap521, &Overlap522, &Overlap523, &Overlap524, &Overlap525, &Overlap526, &Overlap527
    ];

    /// <summary>
    /// An instance's opcodeStepTable refers to one of these at a time. After construction it is the
    /// no-prefix table.
    /// </summary>
    private static readonly ushort[] OpcodeStepTableNoPrefix;
    private static readonly ushort[] OpcodeStepTablePrefixCB;
    private static readonly ushort[] OpcodeStepTablePrefixDD;
    private static readonly ushort[] OpcodeStepTablePrefixED;
    private static readonly ushort[] OpcodeStepTablePrefixFD;
    private static readonly ushort[] OpcodeStepTableDDCB;
    private static readonly ushort[] OpcodeStepTableFDCB;
    /// <summary>
    /// HandleInterrupts reads this table at index im to get the first step of the interrupt entry
    /// sequence.
    /// </summary>
    private static readonly ushort[] InterruptModeStepTable;

    /// <summary>
    /// True when currentStep is 0, 8, 12, 17 or 30, which is where ExecuteInstruction stops.
    /// </summary>
    public bool IsAtInstructionBoundary => IsInstructionBoundaryStart(currentStep);    
    
    /// <summary>
    /// Runs steps until the instruction in progress ends, calling onStepComplete with each step's
    /// ActionRequired. For a plain opcode started at step 0, Step moves to 1 (reported), then 2
    /// (isFirstStep cleared, reported), and later steps are reported too. When the step returns to
    /// 0, ExecuteOverlap runs and the method returns, and that last step is not reported if it was
    /// an OpcodeRead.
    /// </summary>
    public void ExecuteInstruction(Action<ActionRequired> onStepComplete, Action? onBeforeStep = null)
    {
        // Starts true so that the boundary the instruction starts from, or an early return to one,
        // does not end the call before any real work. It is cleared only at the steps in the last
        // switch group.
        var isFirstStep = true;
        while (true)
        {
            // Called before every Step, including the one that finishes the instruction.
            onBeforeStep?.Invoke();

            var actionRequired = Step();

            // A boundary reached after the first step ends the instruction. ExecuteOverlap runs
            // before the final callback, so that callback sees the registers after the overlap.
            if (!isFirstStep && IsInstructionBoundaryStart(currentStep))
            {
                ExecuteOverlap();
                if (actionRequired != ActionRequired.OpcodeRead) // Don't notify about the last OpcodeRead - this is unnecessary.
                {
                    onStepComplete.Invoke(actionRequired);
                }
                return;
            }
            
            // These cases handle landings that are not ending boundaries: prefix fetches, rewinds
            // to a fetch or halt start, and the point where the first step counts as done.
            switch (currentStep)
            {
                // Normal instruction boundaries - no double-step needed.
                case 0 or 8:
                    // During the first step, landing on 0 or 8 only reports the step and keeps
                    // looping.
                    if (!isFirstStep)
                    {
                        onStepComplete.Invoke(actionRequired);
                        return;
                    }
                    break;
                // Landing on step 1 while a prefix table is selected means a further opcode byte
                // is being fetched for the same instruction. Resetting isFirstStep keeps the
                // boundary check from ending the call until step 2 of this fetch clears it again.
                case OpcodeReadStep0 + 1:
                    if (opcodeStepTable != OpcodeStepTableNoPrefix)
                    {
                        isFirstStep = true;
                    }
                    else if (!isFirstStep)
                    {
                        // Step 1 reached after the first step, with no prefix table, is the fetch
                        // of the next instruction. PC is moved back one and the step is reset to
                        // 0, so the next call starts that fetch from the boundary. The method
                        // returns without calling onStepComplete or ExecuteOverlap.
                        PC--;
                        currentStep = OpcodeReadStep0;
                        return;
                    }
                    break;
                case HaltedStep0 + 1:
                    if (!isFirstStep)
                    {
                        // A later step landing on step 9 is rewound to HaltedStep0 and the call
                        // returns without a report, so each call covers one halted cycle.
                        currentStep = HaltedStep0;
                        return;
                    }
                    break;
                
                case OpcodeReadStep0 + 2:
                case HaltedStep0 + 2:
                case IM0Step0 + 1:
                case IM1Step0 + 1:
                case IM2Step0 + 1:
                    // The first step counts as done only at step 2 of a fetch, or once an interrupt
                    // entry has begun. From here on, reaching a boundary ends the instruction.
                    isFirstStep = false;
                    break;
            }
            // Reached for every step that did not return above, including the first step.
            onStepComplete.Invoke(actionRequired);
        }
    }
    
    /// <summary>
    /// Only the fetch start, the halted start and the three interrupt-mode starts count. Steps 1,
    /// 2, 9 and 10 do not.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsInstructionBoundaryStart(ushort step) => step switch
    {
        0 or 8 or IM0Step0 or IM1Step0 or IM2Step0 => true,
        _ => false
    };
    
    /// <summary>
    /// Selects the no-prefix table and builds the three helpers, each holding this instance. No
    /// registers are set, so they start at their default of zero.
    /// </summary>
    public Z80StepEmulator()
    {
        opcodeStepTable = OpcodeStepTableNoPrefix;
        registers = new Z80StepRegisters(this);
        flags = new Z80StepFlags(this);
        interrupts = new Z80StepInterrupts(this);
    }
    
    public ushort Address
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => address;
    }

    /// <summary>
    /// The setter writes the stored byte directly, with no check on currentStep.
    /// </summary>
    public byte Data
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => data;
        [MethodImpl(MethodImplOptions.AggressiveInlining)] set => data = value;
    }
    
    /// <summary>
    /// The stored byte is converted to Z80Pins on every read.
    /// </summary>
    public Z80Pins Pins
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => (Z80Pins)pins;
    }

    public Z80StepRegisters Registers
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => registers;
    }
    
    public Z80StepFlags Flags
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => flags;
    }

    public Z80StepInterrupts Interrupts
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => interrupts;
    }
    
    /// <summary>
    /// Returns true and sets actionRequired to None only when an interrupt is pending and iff1 is
    /// set. In that case it clears halted and jumps currentStep to the entry step for the current
    /// im. Otherwise it returns false and changes nothing.
    /// </summary>
    private static bool HandleInterrupts(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Uses & on two bools, so both fields are read, and the condition holds only when both are
        // true.
        if (emulator.interrupt & emulator.iff1)
        {
            emulator.halted = false;
            // Reads InterruptModeStepTable[im] without a bounds check. For example, im = 1 gives
            // the second entry of the table.
            emulator.currentStep = Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(InterruptModeStepTable), emulator.im);
            actionRequired = ActionRequired.None;
            // Don't acknowledge the interrupt yet.
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Returns 0 for no pending overlap, or the position of overlapPipeline in Overlaps. For
    /// example, a pending Overlap5 is stored as 6, because entry 0 is null.
    /// </summary>
    private unsafe ushort SerializeOverlapPipeline()
    {
        if (overlapPipeline == null)
        {
            return 0;
        }
        
        // A linear search from index 1, because index 0 is the null entry already handled above.
        for (var i = 1; i < Overlaps.Length; i++)
        {
            if (Overlaps[i] == overlapPipeline)
            {
                return (ushort)i;
            }
        }
        
        // Reached only when overlapPipeline is non-null and matches no entry in Overlaps.
        throw new InvalidOperationException("Unknown overlap pipeline.");
    }

    /// <summary>
    /// Reverses SerializeOverlapPipeline: 0 restores a null pointer, and N restores Overlaps[N].
    /// </summary>
    private unsafe void RestoreOverlapPipeline(ushort overlapIndex)
    {
        // Any index at or past the array length is rejected, so a saved value from a longer table
        // fails here instead of reading past the end.
        if (overlapIndex >= Overlaps.Length)
        {
            throw new InvalidOperationException("Unknown overlap pipeline.");
        }
        
        overlapPipeline = Overlaps[overlapIndex];
    }

    /// <summary>
    /// Leaves the registers as they are and only marks the flags as untouched by setting Q to 0.
    /// </summary>
    private static void Overlap0(Z80StepEmulator emulator)
    {
        emulator.Q = 0;
    }

    /// <summary>
    /// Increments B and rebuilds F from the result. Carry is kept, N is cleared, and S, Z, H and
    /// P/V come from the new value. For example, with B = 0x7F the result is 0x80, and F becomes
    /// 0x94 plus the old carry (S, H and P/V set).
    /// </summary>
    private static void Overlap1(Z80StepEmulator emulator)
    {
        emulator.B++;

        // Bits 5 and 3 of F are copied from the result.
        var f = emulator.B & 0x28;
        f |= emulator.F & 0x01;
        // P/V is set only when the result is 0x80, which is the one case where incrementing a
        // signed byte overflows (from 0x7F).
        f |= Unsafe.BitCast<bool, byte>(emulator.B == 0x80) << 2;
        // Half-carry is set when the low nibble wraps to 0, which means a carry came out of bit 3.
        f |= Unsafe.BitCast<bool, byte>((emulator.B & 0x0F) is 0x00) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.B is 0x00) << 6;
        f |= emulator.B & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Decrements B and rebuilds F: N is set, carry is kept, and the rest come from the result. For
    /// example, with B = 0x80 the result is 0x7F, and F becomes 0x3E plus the old carry (bits 5 and
    /// 3, H, P/V and N).
    /// </summary>
    private static void Overlap2(Z80StepEmulator emulator)
    {
        emulator.B--;

        // Starts with 0x02 so N is always set after a decrement.
        var f = 0x02;
        f |= emulator.B & 0x28;
        f |= emulator.F & 0x01;
        // P/V is set only when the result is 0x7F, the one overflowing case (from 0x80).
        f |= Unsafe.BitCast<bool, byte>(emulator.B is 0x7F) << 2;
        // Half-carry is set when the low nibble wraps to 0x0F, which means a borrow from bit 4.
        f |= Unsafe.BitCast<bool, byte>((emulator.B & 0x0F) is 0x0F) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.B is 0x00) << 6; 
        f |= emulator.B & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Rotates A left one bit, with bit 7 going into both bit 0 and carry. S, Z and P/V are kept,
    /// and H and N are cleared. For example, A = 0x81 becomes 0x03 with carry set.
    /// </summary>
    private static void Overlap3(Z80StepEmulator emulator)
    {
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A << 1) | (emulator.A >> 7));
        var f = emulator.A & 0x28;
        f |= emulator.F & 0xC4;
        f |= (oldA >> 7) & 0x01;
        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Swaps AF with Shadow_AF as whole words, so A and F move together.
    /// </summary>
    private static void Overlap4(Z80StepEmulator emulator)
    {
        var temp = emulator.Shadow_AF;
        emulator.Shadow_AF = emulator.AF;
        emulator.AF = temp;
        emulator.Q = 0;
    }

    /// <summary>
    /// Same increment and flag rule as Overlap1, applied to C.
    /// </summary>
    private static void Overlap5(Z80StepEmulator emulator)
    {
        emulator.C++;

        var f = emulator.C & 0x28;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(emulator.C is 0x80) << 2; 
        f |= Unsafe.BitCast<bool, byte>((emulator.C & 0x0F) == 0x00) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.C is 0x00) << 6;
        f |= emulator.C & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same decrement and flag rule as Overlap2, applied to C.
    /// </summary>
    private static void Overlap6(Z80StepEmulator emulator)
    {
        emulator.C--;

        var f = 0x02;
        f |= emulator.C & 0x28;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(emulator.C is 0x7F) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.C & 0x0F) is 0x0F) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.C is 0x00) << 6;
        f |= emulator.C & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Rotates A right one bit, with bit 0 going into both bit 7 and carry. For example, A = 0x01
    /// becomes 0x80 with carry set.
    /// </summary>
    private static void Overlap7(Z80StepEmulator emulator)
    {
        var oldA = emulator.A;
        // The cast to byte drops the bits that A << 7 pushes above bit 7.
        emulator.A = (byte)((emulator.A >> 1) | ((emulator.A) << 7));
        var f = oldA & 0x01;
        f |= emulator.A & 0x28;
        f |= emulator.F & 0xC4;
        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same increment and flag rule as Overlap1, applied to D.
    /// </summary>
    private static void Overlap8(Z80StepEmulator emulator)
    {
        emulator.D++;

        var f = emulator.D & 0x28;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(emulator.D is 0x80) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.D & 0x0F) is 0x00) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.D is 0x00) << 6;
        f |= emulator.D & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same decrement and flag rule as Overlap2, applied to D.
    /// </summary>
    private static void Overlap9(Z80StepEmulator emulator)
    {
        emulator.D--;

        var f = 0x02;
        f |= emulator.D & 0x28;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(emulator.D is 0x7F) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.D & 0x0F) is 0x0F) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.D is 0x00) << 6;
        f |= emulator.D & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Rotates A left through carry: the old carry enters bit 0 and the old bit 7 becomes the new
    /// carry. For example, A = 0x80 with carry clear gives A = 0x00 and carry set.
    /// </summary>
    private static void Overlap10(Z80StepEmulator emulator)
    {
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A << 1) | (emulator.F & 0x01));
        
        var f = emulator.A & 0x28;
        // F still holds the old flags at this point, because F is only written after the new value
        // is fully built.
        f |= emulator.F & 0xC4;
        // oldA is a byte, so shifting right by 7 leaves only 0 or 1.
        f |= oldA >> 7;
        
        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same increment and flag rule as Overlap1, applied to E.
    /// </summary>
    private static void Overlap11(Z80StepEmulator emulator)
    {
        emulator.E++;

        var f = emulator.E & 0x28;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(emulator.E is 0x80) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.E & 0x0F) is 0x00) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.E is 0x00) << 6;
        f |= emulator.E & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same decrement and flag rule as Overlap2, applied to E.
    /// </summary>
    private static void Overlap12(Z80StepEmulator emulator)
    {
        emulator.E--;

        var f = 0x02;
        f |= emulator.E & 0x28;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(emulator.E is 0x7F) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.E & 0x0F) is 0x0F) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.E is 0x00) << 6;
        f |= emulator.E & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Rotates A right through carry: the old carry enters bit 7 and the old bit 0 becomes the new
    /// carry. For example, A = 0x01 with carry set gives A = 0x80 and carry set.
    /// </summary>
    private static void Overlap13(Z80StepEmulator emulator)
    {
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A >> 1) | ((emulator.F & 0x01) << 7));
        var f = emulator.A & 0x28;
        f |= emulator.F & 0xC4;
        f |= oldA & 0x01;
        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same increment and flag rule as Overlap1, applied to H.
    /// </summary>
    private static void Overlap14(Z80StepEmulator emulator)
    {
        emulator.H++;

        var f = emulator.H & 0x28;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(emulator.H is 0x80) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.H & 0x0F) is 0x00) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.H is 0x00) << 6;
        f |= emulator.H & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same decrement and flag rule as Overlap2, applied to H.
    /// </summary>
    private static void Overlap15(Z80StepEmulator emulator)
    {
        emulator.H--;

        var f = 0x02;
        f |= emulator.H & 0x28;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(emulator.H is 0x7F) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.H & 0x0F) is 0x0F) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.H is 0x00) << 6;
        f |= emulator.H & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Adjusts A to packed decimal after an add or subtract, depending on the N flag. For example,
    /// with A = 0x3C and N, H and C all clear: the low nibble 0xC is above 9, so the offset is 6
    /// and A becomes 0x42. H is set, parity is even, and F = 0x14.
    /// </summary>
    private static void Overlap16(Z80StepEmulator emulator)
    {
        var lowNibble = emulator.A & 0x0F;
        var offset = 0;
        // The low digit needs correcting when half-carry was set or the low nibble is above 9. The
        // nibble is taken before A changes.
        if ((emulator.F & 0x10) is 0x10 || lowNibble > 9)
        {
            offset += 6;
        }

        var newCarry = 0;
        // The high digit needs correcting when carry was set or A is above 0x99. In that case
        // carry stays set in the result.
        if ((emulator.F & 0x01) is 0x01 || emulator.A > 0x99)
        {
            offset += 0x60;
            newCarry = 0xFF;
        }

        // N selects the direction: the offset is subtracted after a subtraction and added after an
        // addition.
        if ((emulator.F & 0x02) is 0x02)
        {
            emulator.A -= (byte)offset;
        }
        else
        {
            emulator.A += (byte)offset;
        }
        
        var newHc = 0;
        // After a subtraction, H is set only when it was already set and the low nibble was below
        // 6. After an addition, H is set when the low nibble was 0x0A or more.
        if ((emulator.F & 0x02) is 0x02)
        {
            if ((emulator.F & 0x10) is 0x10 && lowNibble < 6)
            {
                newHc = 0xFF;
            }
        }
        else if (lowNibble >= 0x0A)
        {
            newHc = 0xFF;
        }

        var f = newCarry & 0x01;
        // 0xA8 copies S and bits 5 and 3 from the adjusted A. N is carried over unchanged.
        f |= emulator.A & 0xA8;
        f |= newHc & 0x10;
        f |= emulator.F & 0x02;
        // P/V holds parity here: it is set when A has an even number of 1 bits, for example 0x42
        // with two bits set.
        f |= (~BitOperations.PopCount(emulator.A) & 0x01) << 2;
        f |= Unsafe.BitCast<bool, byte>(emulator.A is 0x00) << 6;
        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same increment and flag rule as Overlap1, applied to L.
    /// </summary>
    private static void Overlap17(Z80StepEmulator emulator)
    {
        emulator.L++;

        var f = emulator.L & 0x28;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(emulator.L is 0x80) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.L & 0x0F) is 0x00) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.L is 0x00) << 6;
        f |= emulator.L & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same decrement and flag rule as Overlap2, applied to L.
    /// </summary>
    private static void Overlap18(Z80StepEmulator emulator)
    {
        emulator.L--;

        var f = 0x02;
        f |= emulator.L & 0x28;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(emulator.L is 0x7F) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.L & 0x0F) is 0x0F) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.L is 0x00) << 6;
        f |= emulator.L & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Inverts every bit of A, then sets H and N. S, Z, P/V and carry are kept, and bits 5 and 3
    /// come from the new A. For example, A = 0x0F becomes 0xF0.
    /// </summary>
    private static void Overlap19(Z80StepEmulator emulator)
    {
        emulator.A = (byte)~emulator.A;
        var f = 0x12;
        f |= emulator.A & 0x28;
        f |= emulator.F & 0xC5;
        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Sets carry and clears H and N, keeping S, Z and P/V. Bits 5 and 3 come from a value built
    /// with Q, F and A.
    /// </summary>
    private static void Overlap20(Z80StepEmulator emulator)
    {
        // Since ^ binds tighter than |, this computes (Q ^ F) | A. When Q still equals F because
        // the last overlap rebuilt the flags, this reduces to A. When Q is 0, it is F | A.
        var temp = emulator.Q ^ emulator.F | emulator.A;
        var f = 0x01;
        f |= temp & 0x28;
        f |= emulator.F & 0xC4;
        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same increment and flag rule as Overlap1, applied to A.
    /// </summary>
    private static void Overlap21(Z80StepEmulator emulator)
    {
        emulator.A++;

        var f = emulator.A & 0x28;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(emulator.A is 0x80) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.A & 0x0F) is 0x00) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.A is 0x00) << 6;
        f |= emulator.A & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same decrement and flag rule as Overlap2, applied to A.
    /// </summary>
    private static void Overlap22(Z80StepEmulator emulator)
    {
        emulator.A--;

        var f = 0x02;
        f |= emulator.A & 0x28;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(emulator.A is 0x7F) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.A & 0x0F) is 0x0F) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.A is 0x00) << 6; 
        f |= emulator.A & 0x80;

        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Inverts carry, moves the old carry into H, clears N and keeps S, Z and P/V. Bits 5 and 3 are
    /// chosen through Q the same way as in Overlap20.
    /// </summary>
    private static void Overlap23(Z80StepEmulator emulator)
    {       
        var f = (emulator.Q ^ emulator.F | emulator.A) & 0x28;
        f |= emulator.F & 0xC4;
        // The new carry is 1 exactly when the old carry bit was 0.
        f |= Unsafe.BitCast<bool, byte>((emulator.F & 0x01) is 0x00);
        // The old carry, shifted from bit 0 to bit 4, becomes the half-carry.
        f |= (emulator.F & 0x01) << 4;
        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }
    
    /// <summary>
    /// Overlap24 to Overlap59 and Overlap61 to Overlap66 each copy one 8-bit register into another
    /// and leave F alone, so Q is 0.
    /// </summary>
    private static void Overlap24(Z80StepEmulator emulator) { emulator.B = emulator.C; emulator.Q = 0; }
    private static void Overlap25(Z80StepEmulator emulator) { emulator.B = emulator.D; emulator.Q = 0; }
    private static void Overlap26(Z80StepEmulator emulator) { emulator.B = emulator.E; emulator.Q = 0; }
    private static void Overlap27(Z80StepEmulator emulator) { emulator.B = emulator.H; emulator.Q = 0; }
    private static void Overlap28(Z80StepEmulator emulator) { emulator.B = emulator.L; emulator.Q = 0; }
    private static void Overlap29(Z80StepEmulator emulator) { emulator.B = emulator.A; emulator.Q = 0; }
    private static void Overlap30(Z80StepEmulator emulator) { emulator.C = emulator.B; emulator.Q = 0; }
    private static void Overlap31(Z80StepEmulator emulator) { emulator.C = emulator.D; emulator.Q = 0; }
    private static void Overlap32(Z80StepEmulator emulator) { emulator.C = emulator.E; emulator.Q = 0; }
    private static void Overlap33(Z80StepEmulator emulator) { emulator.C = emulator.H; emulator.Q = 0; }
    private static void Overlap34(Z80StepEmulator emulator) { emulator.C = emulator.L; emulator.Q = 0; }
    private static void Overlap35(Z80StepEmulator emulator) { emulator.C = emulator.A; emulator.Q = 0; }
    private static void Overlap36(Z80StepEmulator emulator) { emulator.D = emulator.B; emulator.Q = 0; }
    private static void Overlap37(Z80StepEmulator emulator) { emulator.D = emulator.C; emulator.Q = 0; }
    private static void Overlap38(Z80StepEmulator emulator) { emulator.D = emulator.E; emulator.Q = 0; }
    private static void Overlap39(Z80StepEmulator emulator) { emulator.D = emulator.H; emulator.Q = 0; }
    private static void Overlap40(Z80StepEmulator emulator) { emulator.D = emulator.L; emulator.Q = 0; }
    private static void Overlap41(Z80StepEmulator emulator) { emulator.D = emulator.A; emulator.Q = 0; }
    private static void Overlap42(Z80StepEmulator emulator) { emulator.E = emulator.B; emulator.Q = 0; }
    private static void Overlap43(Z80StepEmulator emulator) { emulator.E = emulator.C; emulator.Q = 0; }
    private static void Overlap44(Z80StepEmulator emulator) { emulator.E = emulator.D; emulator.Q = 0; }
    private static void Overlap45(Z80StepEmulator emulator) { emulator.E = emulator.H; emulator.Q = 0; }
    private static void Overlap46(Z80StepEmulator emulator) { emulator.E = emulator.L; emulator.Q = 0; }
    private static void Overlap47(Z80StepEmulator emulator) { emulator.E = emulator.A; emulator.Q = 0; }
    private static void Overlap48(Z80StepEmulator emulator) { emulator.H = emulator.B; emulator.Q = 0; }
    private static void Overlap49(Z80StepEmulator emulator) { emulator.H = emulator.C; emulator.Q = 0; }
    private static void Overlap50(Z80StepEmulator emulator) { emulator.H = emulator.D; emulator.Q = 0; }
    private static void Overlap51(Z80StepEmulator emulator) { emulator.H = emulator.E; emulator.Q = 0; }
    private static void Overlap52(Z80StepEmulator emulator) { emulator.H = emulator.L; emulator.Q = 0; }
    private static void Overlap53(Z80StepEmulator emulator) { emulator.H = emulator.A; emulator.Q = 0; }
    private static void Overlap54(Z80StepEmulator emulator) { emulator.L = emulator.B; emulator.Q = 0; }
    private static void Overlap55(Z80StepEmulator emulator) { emulator.L = emulator.C; emulator.Q = 0; }
    private static void Overlap56(Z80StepEmulator emulator) { emulator.L = emulator.D; emulator.Q = 0; }
    private static void Overlap57(Z80StepEmulator emulator) { emulator.L = emulator.E; emulator.Q = 0; }
    private static void Overlap58(Z80StepEmulator emulator) { emulator.L = emulator.H; emulator.Q = 0; }
    private static void Overlap59(Z80StepEmulator emulator) { emulator.L = emulator.A; emulator.Q = 0; }
    /// <summary>
    /// Only marks the processor as halted. HandleInterrupts clears this again when it takes an
    /// interrupt.
    /// </summary>
    private static void Overlap60(Z80StepEmulator emulator) { emulator.halted = true; emulator.Q = 0; }
    private static void Overlap61(Z80StepEmulator emulator) { emulator.A = emulator.B; emulator.Q = 0; }
    private static void Overlap62(Z80StepEmulator emulator) { emulator.A = emulator.C; emulator.Q = 0; }
    private static void Overlap63(Z80StepEmulator emulator) { emulator.A = emulator.D; emulator.Q = 0; }
    private static void Overlap64(Z80StepEmulator emulator) { emulator.A = emulator.E; emulator.Q = 0; }
    private static void Overlap65(Z80StepEmulator emulator) { emulator.A = emulator.H; emulator.Q = 0; }
    private static void Overlap66(Z80StepEmulator emulator) { emulator.A = emulator.L; emulator.Q = 0; }

    /// <summary>
    /// Adds B to A and rebuilds every flag, with N cleared because no 0x02 is included. For
    /// example, 0x7F + 0x01 = 0x80 gives F = 0x94 (S, H and P/V), and 0xFF + 0x01 = 0x100 leaves A
    /// = 0 with Z and carry set.
    /// </summary>
    private static void Overlap67(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var value = emulator.B;
        // The sum is an int in the range 0 to 0x1FE, so bit 8 holds the carry out of bit 7 before
        // the cast drops it.
        var sum = a + value;
        emulator.A = (byte)sum;

        var f = sum & 0xA8;
        f |= sum >> 8;                                                  // Carry
        f |= ((sum ^ a) & (sum ^ value) & 0x80) >> 5;                   // Parity/overflow 
        f |= (a ^ value ^ sum) & 0x10;                                  // Half-carry
        f |= Unsafe.BitCast<bool, byte>(emulator.A is 0x00) << 6;       // Zero
        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }
    
    /// <summary>
    /// Same addition and flag rule as Overlap67, with C as the operand.
    /// </summary>
    private static void Overlap68(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var value = emulator.C;
        var sum = a + value;
        emulator.A = (byte)sum;

        var f = sum & 0xA8;
        f |= sum >> 8;                                                  // Carry
        f |= ((sum ^ a) & (sum ^ value) & 0x80) >> 5;                   // Parity/overflow 
        f |= (a ^ value ^ sum) & 0x10;                                  // Half-carry
        f |= Unsafe.BitCast<bool, byte>(emulator.A is 0x00) << 6;       // Zero
        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }
    
    /// <summary>
    /// Same addition and flag rule as Overlap67, with D as the operand.
    /// </summary>
    private static void Overlap69(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var value = emulator.D;
        var sum = a + value;
        emulator.A = (byte)sum;

        var f = sum & 0xA8;
        f |= sum >> 8;                                                  // Carry
        f |= ((sum ^ a) & (sum ^ value) & 0x80) >> 5;                   // Parity/overflow 
        f |= (a ^ value ^ sum) & 0x10;                                  // Half-carry
        f |= Unsafe.BitCast<bool, byte>(emulator.A is 0x00) << 6;       // Zero
        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }
    
    /// <summary>
    /// Same addition and flag rule as Overlap67, with E as the operand.
    /// </summary>
    private static void Overlap70(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var value = emulator.E;
        var sum = a + value;
        emulator.A = (byte)sum;

        var f = sum & 0xA8;
        f |= sum >> 8;                                                  // Carry
        f |= ((sum ^ a) & (sum ^ value) & 0x80) >> 5;                   // Parity/overflow 
        f |= (a ^ value ^ sum) & 0x10;                                  // Half-carry
        f |= Unsafe.BitCast<bool, byte>(emulator.A is 0x00) << 6;       // Zero
        emulator.F = (byte)f;
        emulator.Q = emulator.F;
    }
}
