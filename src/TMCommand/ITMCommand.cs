namespace TMCommand
{
    // An undoable edit of the training-manager editor.
    public interface ITMCommand
    {
        void Execute();
        void Undo();
        void Clear();
    }
}
