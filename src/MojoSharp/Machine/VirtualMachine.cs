/*
 * Interprets compiled bytecode. Each step reads the next element as an InstructionId, looks up its
 * instruction and executes it; instructions can pull operands with NextItem and move the cursor
 * with Jump. Init finds the MojoManager and wires the shared stack, variables and instruction set.
 * Reset loads new bytecode and clears per-run state. Run with bytecode allows one background
 * thread at a time, while RunUnthreaded runs on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MojoSharp.Utils;
using UnityEngine;
using Zenject;

namespace MojoSharp.Machine
{
    public class VirtualMachine
    {
        private readonly Stack stack = new Stack();
        private readonly VariableSet variables = new VariableSet();
        private readonly InstructionSet instructionSet = new InstructionSet();

        private MojoManager mojoManager;
        private Context.Context Context => mojoManager.Context;
        private MainThreadHelper MainThread => mojoManager.mainThreadHelper;

        /// <summary>
        /// NextItem pre-increments this index, so -1 means the cursor sits before the first
        /// element.
        /// </summary>
        private int instructionIndex;
        private MojoSharp.Compilator.ByteCode byteCode;
        private Thread vmThread;

        /// <summary>
        /// Static, so setting it stops the loop of every VirtualMachine, and any Init clears it for
        /// all of them.
        /// </summary>
        public static bool exerciseFinished = false;

        public bool FinishThread { private get; set; } = false;

        public void Init()
        {
            exerciseFinished = false;
            mojoManager = UnityEngine.Object.FindObjectOfType<MojoManager>();
            instructionIndex = -1;
            // Clears the previous contents before the Init calls below. instructionSet.Init needs
            // Context and MainThread, which read through the mojoManager found just above.
            Destroy();
            variables.Init();
            stack.Init();
            instructionSet.Init(this, stack, variables, Context, MainThread);
        }

        public void Reset(MojoSharp.Compilator.ByteCode byteCode)
        {
            ResetDestroy();
            this.byteCode = byteCode;
            instructionIndex = -1;
            FinishThread = false;
            variables.Init();
            stack.Init();
        }

        public object NextItem()
        {
            return byteCode.GetElement(++instructionIndex);
        }

        public MojoSharp.Common.InstructionId NextInstruction()
        {
            return (MojoSharp.Common.InstructionId)NextItem();
        }

        public void Jump(int jump)
        {
            instructionIndex += jump;
        }

        public void RunUnthreaded(MojoSharp.Compilator.ByteCode byteCode)
        {
            Reset(byteCode);
            Run();
        }

        public void Run(MojoSharp.Compilator.ByteCode byteCode)
        {
            // A call made while the thread is still alive is ignored, including the bytecode it
            // was given.
            if (vmThread != null && vmThread.IsAlive)
            {
                return;
            }

            Reset(byteCode);

            vmThread = new Thread(Run);
            vmThread.Start();
        }

        private void Run()
        {
            try
            {
                do
                {
                    instructionSet.Get(NextInstruction()).Execute();
                } while (instructionIndex < byteCode.Count - 1 && !exerciseFinished && !FinishThread);
                return;
            }
            catch (Exception e)
            {
                Debug.LogError($"Thread Error:" + e.Source + " - " + e.Message + " - " + e.StackTrace);

                // Logged first, then rethrown; on the threaded path the exception leaves the
                // thread's entry method.
                throw;
            }
        }

        public void Log(out List<string> stackLog, out List<string> variableLog, out List<string> instructionLog)
        {
            stackLog = stack.Log();
            variableLog = variables.Log();
            instructionLog = instructionSet.Log();
        }

        /// <summary>
        /// Unlike Destroy, this keeps the instruction set built in Init, so Reset can reuse it from
        /// run to run.
        /// </summary>
        private void ResetDestroy()
        {
            stack?.Destroy();
            variables?.Destroy();
            byteCode?.Destroy();
            byteCode = null;
        }

        public void Destroy()
        {
            stack?.Destroy();
            instructionSet?.Destroy();
            variables?.Destroy();
            byteCode?.Destroy();
            byteCode = null;
        }

        public void Inject(DiContainer container)
        {
            instructionSet.Inject(container);
        }
    }
}
