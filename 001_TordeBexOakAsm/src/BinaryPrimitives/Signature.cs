namespace TordeBex.OakAsm.BinaryPrimitives;
