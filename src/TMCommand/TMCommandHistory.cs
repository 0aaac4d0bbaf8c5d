using System.Collections.Generic;

namespace TMCommand
{
    // The editor's undo/redo history. A new command drops the undone ones (Clear lets them free what they hold).
    public class TMCommandHistory
    {
        readonly Stack<ITMCommand> done = new Stack<ITMCommand>();
        readonly Stack<ITMCommand> undone = new Stack<ITMCommand>();

        public void Execute(ITMCommand command)
        {
            command.Execute();
            done.Push(command);
            while (undone.Count > 0) undone.Pop().Clear();
        }

        public bool Undo()
        {
            if (done.Count == 0) return false;
            var command = done.Pop();
            command.Undo();
            undone.Push(command);
            return true;
        }

        public bool Redo()
        {
            if (undone.Count == 0) return false;
            var command = undone.Pop();
            command.Execute();
            done.Push(command);
            return true;
        }
    }
}
