// Stand-in for Zenject: installers (plain and MonoBehaviour) that add bindings to a context's container.
using UnityEngine;

namespace Zenject
{
    public interface IInstaller
    {
        void InstallBindings();
    }

    public abstract class InstallerBase : IInstaller
    {
        [Inject] protected DiContainer Container { get; set; }
        public abstract void InstallBindings();
    }

    public abstract class Installer<TDerived> : InstallerBase where TDerived : Installer<TDerived>
    {
        public static void Install(DiContainer container) => container.Instantiate<TDerived>().InstallBindings();
    }

    public class MonoInstallerBase : MonoBehaviour, IInstaller
    {
        [Inject] protected DiContainer Container { get; set; }
        /// <summary>
        /// Does nothing in this stub, unlike Zenject, where this base method throws
        /// NotImplementedException.
        /// </summary>
        public virtual void InstallBindings() { }
    }

    public class MonoInstaller : MonoInstallerBase { }
}
