/*
 * Builds the circuit-line renderer and distance-label templates from components when the inspector
 * leaves them unassigned, parks them under an inactive holder, and registers the renderer's object
 * as a named entity. It then binds the settings and a factory for each circuit-line piece, and the
 * editor's lines manager as a singleton on its own new object.
 */
using System;
using TellaDor.Configuration;
using RouteCreator;
using TellaDor.Services.TrainingManager;
using TMPro;
using UnityEngine;
using Zenject;

// Scene context: circuit lines (the editor's manager, which also loads the exercise's lines for the driver; the lines, nodes,
// renderers and distance labels). In simulation the line renderer is spawned as the entity named like settings.circuitLineRenderer.
public class CircuitLinesInstaller : JALTALORMonoInstaller
{
    /// <summary>
    /// Serializable, so the materials, widths and renderer can be set from the inspector.
    /// </summary>
    [Serializable]
    public class CircuitLineSettings
    {
        public Material TMModeMaterial = new Material { name = "CircuitLineTM" };
        public Material SimModeMaterial = new Material { name = "CircuitLineSim" };
        public float defaultLineWidth = 0.5f;
        public float lineHeightInSimMode = 0.05f;
        public CircuitLineRenderer circuitLineRenderer;
    }

    public CircuitLineSettings settings = new CircuitLineSettings();
    public DistanceToNextNodeCanvas distanceCanvasPrefab;

    public override void InstallBindings()
    {
        var holder = new GameObject("CircuitLinePrefabs");
        // An inactive parent keeps the template objects out of the running scene.
        holder.SetActive(false);
        if (settings.circuitLineRenderer == null)
        {
            var go = new GameObject("Circuit_LineRenderer");
            go.transform.SetParent(holder.transform);
            var r = go.AddComponent<CircuitLineRenderer>();
            // The renderer's Unity line renderer and collider are wired by hand because no prefab
            // supplies them.
            r._unityEngineLineRender = go.AddComponent<LineRenderer>();
            r._meshCollider = go.AddComponent<MeshCollider>();
            go.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            settings.circuitLineRenderer = r;
        }
        if (distanceCanvasPrefab == null)
        {
            var go = new GameObject("DistanceToNextNode");
            go.transform.SetParent(holder.transform);
            distanceCanvasPrefab = go.AddComponent<DistanceToNextNodeCanvas>();
            distanceCanvasPrefab._distanceTextField = go.AddComponent<TextMeshProUGUI>();
        }
        // In simulation the line renderer is spawned by its name.
        Container.BindInstance(settings.circuitLineRenderer.gameObject).WithId(TellaDor.Services.GameObjectCreationService.Entity);
        Container.BindInstance(settings);
        Container.BindFactory<Vector3, CircuitLineController, CircuitLineController.Factory>();
        // The node factory takes a position and two integers and creates a new object for every
        // node.
        Container.BindFactory<Vector3, int, int, TmCircuitLineNode, TmCircuitLineNode.Factory>().FromNewComponentOnNewGameObject();
        // Each renderer is a new instance of the template, either the inspector's or the one built
        // above.
        Container.BindFactory<CircuitLineRenderer, CircuitLineRenderer.CircuitLineRendererFactory>().FromComponentInNewPrefab(settings.circuitLineRenderer);
        Container.BindFactory<DistanceToNextNodeCanvas, DistanceToNextNodeCanvas.DistanceToNextNodeCanvasFactory>().FromComponentInNewPrefab(distanceCanvasPrefab);
        Container.BindFactory<EditCircuitLinesCanvas, EditCircuitLinesCanvas.EditCircuitLinesCanvasFactory>();
        Container.BindInterfacesAndSelfTo<TrainingManagerEditorCircuitLinesManager>().FromNewComponentOnNewGameObject().AsSingle();
    }
}
