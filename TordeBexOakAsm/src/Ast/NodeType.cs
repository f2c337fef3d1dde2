/*
 * Lists the AST node kinds in alphabetical order. Values are implicit from 0, so inserting a
 * member renumbers every member after it.
 */
namespace TordeBex.OakAsm.Ast;

public enum NodeType
{
    BitLiteral,
    ByteLiteral,
    ByteReference,
    Comment,
    Condition,
    Directive,
    Label,
    OffsetLiteral,
    OffsetReference,
    Opcode,
    ParsingOnly,
    Port,
    Register,
    Source,
    StringLiteral,
    ValueAt,
    WordLiteral,
    WordReference
}
