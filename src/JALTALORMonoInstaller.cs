using Zenject;

// Base of the program's installers.
public abstract class JALTALORMonoInstaller : MonoInstaller
{
    public abstract override void InstallBindings();
}
