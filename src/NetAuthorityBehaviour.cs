using System.Collections;
using TellaDor.Services;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

// A behaviour that syncs its object over the network from the copy with authority. When it wakes on an object it checks that
// the object is of its kind (ShouldAddBehaviour), else removes itself; then prepares the object and itself, once (the flag
// travels with the object's copies). A prefab's maker may prepare it ahead on any object (kept), as the editor would. The
// copy with authority sends (NetUpdate) sendRate times a second while connected.
public abstract class NetAuthorityBehaviour : NetworkBehaviour
{
    public float sendRate;
    [SerializeField] bool configured;
    [InjectOptional] protected INetService NetService;
    [Inject] internal DiContainer container;

    protected abstract bool ShouldAddBehaviour();
    protected abstract void AddBehaviourToGameObject();
    protected abstract void DefaultConfiguration();
    protected virtual void NetStart() { }
    protected virtual void NetUpdate() { }

    protected void Awake() => Configure();

    // Prepares the object and this behaviour unless done; false when the behaviour does not belong on the object.
    public bool Configure(bool kept = false)
    {
        if (configured) return true;
        configured = true;
        if (!kept && !ShouldAddBehaviour())
        {
            DestroyImmediate(this, true);
            return false;
        }
        AddBehaviourToGameObject();
        DefaultConfiguration();
        return this != null;
    }

    protected void Start()
    {
        NetStart();
        if (hasAuthority) OnStartAuthority();
    }

    public override void OnStartAuthority()
    {
        if (sendRate > 0) StartCoroutine(UpdateIfConnected());
    }

    protected IEnumerator UpdateIfConnected()
    {
        while (true)
        {
            if (hasAuthority && NetService != null && NetService.IsConnected()) NetUpdate();
            yield return new WaitForSeconds(1f / sendRate);
        }
    }
}

// Networked parts of an object: the object's TransformSync sends them (local pose) with the object.
public static class NetGameObjectUtils
{
    public static void AddNetChild(GameObject parent, GameObject child, bool syncRotation)
    {
        var sync = parent.GetComponentInParent<TransformSync>();
        if (sync == null)
        {
            // Added at run time, so the scene's container (the one that injected the caller on parent) injects it.
            sync = parent.AddComponent<TransformSync>();
            parent.GetComponent<NetAuthorityBehaviour>().container?.Inject(sync);
        }
        if (sync == null || !sync.Configure())
        {
            Debug.LogWarning("No network sync on " + parent.name + " for its part " + child.name);
            return;
        }
        sync.AddTransform(child.transform, syncRotation);
    }
}

namespace TellaDor.Services
{
    public interface INetService
    {
        bool IsConnected();
    }

    // The session between this simulator and the other stations: connected while a client is linked to the server.
    public class NetService : INetService
    {
        public bool IsConnected() => NetworkServer.active && NetworkServer.connections.Count > 0;
    }
}
