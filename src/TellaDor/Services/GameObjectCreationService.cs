using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace TellaDor.Services
{
    public interface IGameObjectCreationService
    {
        GameObject Create(GameObject prefab);
        void GetEntity(string name, Action<GameObject> onLoaded);
        void NetCreate(GameObject prefab, Action<GameObject> onSpawned);
    }

    // Creates scene objects from prefabs through the scene container, so their components get injected. Entities are the
    // prefabs known by name: given to the scene installer, or bound with the id Entity by the installers that build their
    // default prefabs. With no network session, NetCreate spawns locally.
    public class GameObjectCreationService : IGameObjectCreationService
    {
        public const string Entity = "Entity";
        readonly DiContainer container;
        readonly Dictionary<string, GameObject> entities = new Dictionary<string, GameObject>();

        public GameObjectCreationService(DiContainer container, List<GameObject> entityPrefabs, [Inject(Id = Entity, Optional = true)] List<GameObject> installed)
        {
            this.container = container;
            foreach (var p in (installed ?? new List<GameObject>()).Concat(entityPrefabs ?? new List<GameObject>())) Register(p);
        }

        public void Register(GameObject prefab) { if (prefab != null) entities[prefab.name] = prefab; }

        public GameObject Create(GameObject prefab) => container.InstantiatePrefab(prefab);

        public void GetEntity(string name, Action<GameObject> onLoaded)
        {
            if (name != null && entities.TryGetValue(name, out var prefab)) onLoaded?.Invoke(prefab);
            else Debug.LogError($"[GameObjectCreation] no entity named '{name}'");
        }

        public void NetCreate(GameObject prefab, Action<GameObject> onSpawned) => onSpawned?.Invoke(Create(prefab));
    }
}
