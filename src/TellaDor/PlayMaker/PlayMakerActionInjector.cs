/*
 * Hooks PlayMaker's global action preprocessor so that actions are injected from the container,
 * and puts the earlier hook back on dispose.
 */
using System;
using HutongGames.PlayMaker;
using Zenject;

namespace TellaDor.PlayMaker
{
    // Injects every PlayMaker action through the context's container before the action first runs.
    public class PlayMakerActionInjector : IInitializable, IDisposable
    {
        readonly DiContainer container;
        readonly Action<FsmStateAction> inject;
        Action<FsmStateAction> previous;

        public PlayMakerActionInjector(DiContainer container)
        {
            this.container = container;
            // Kept in a field so Dispose can compare by reference and restore the earlier hook
            // only if this one is still installed.
            inject = a => this.container.Inject(a);
        }

        public void Initialize()
        {
            previous = PlayMakerFSM.ActionPreprocessor;
            PlayMakerFSM.ActionPreprocessor = inject;
        }

        public void Dispose()
        {
            if (PlayMakerFSM.ActionPreprocessor == inject) PlayMakerFSM.ActionPreprocessor = previous;
        }
    }
}
