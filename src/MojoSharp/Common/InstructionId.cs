namespace MojoSharp.Common
{
    // The bytecode's instructions; each is followed in the item list by its operands.
    public enum InstructionId
    {
        PushConst,   // value
        Load,        // variable name
        Store,       // variable name (pops)
        Pop,
        Call,        // class name, method name
        Jump,        // relative offset from the operand
        JumpIfFalse, // relative offset (pops a boolean)
        Add,
        Less,
        Equal,
        Not
    }
}
