using MojoSharp.Utils;
using UnityEngine;

namespace MojoSharp
{
    // One per scene: the scripts' shared context and the main-thread queue that it drains every frame.
    public class MojoManager : MonoBehaviour
    {
        public Context.Context Context { get; } = new Context.Context();
        public MainThreadHelper mainThreadHelper = new MainThreadHelper();

        void Update() => mainThreadHelper.Update();
    }
}
