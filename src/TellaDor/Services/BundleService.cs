/*
 * Finds an asset by name across every asset bundle file in StreamingAssets/Bundles and hands it to
 * a callback synchronously, before LoadAsset returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TellaDor.Services
{
    public interface IBundleService
    {
        void LoadAsset(string assetName, Action<UnityEngine.Object> onLoaded);
    }

    // Serves assets from the asset bundles shipped in StreamingAssets/Bundles (every file there, loaded on first use).
    public class BundleService : IBundleService
    {
        List<AssetBundle> bundles;

        public void LoadAsset(string assetName, Action<UnityEngine.Object> onLoaded)
        {
            // Bundles load once, on the first request; a missing folder or an unloadable file
            // leaves the list short and is not retried.
            if (bundles == null)
            {
                bundles = new List<AssetBundle>();
                string folder = Path.Combine(Application.streamingAssetsPath, "Bundles");
                if (Directory.Exists(folder))
                    foreach (var file in Directory.GetFiles(folder))
                    {
                        var b = AssetBundle.LoadFromFile(file);
                        if (b != null) bundles.Add(b);
                    }
            }
            // Bundles are searched in the order Directory.GetFiles returned them, and the first
            // one holding the name wins.
            foreach (var b in bundles)
            {
                var asset = b.LoadAsset(assetName);
                if (asset != null) { onLoaded?.Invoke(asset); return; }
            }
            Debug.LogWarning("[Bundles] asset not found: " + assetName);
            // Callers get null when no bundle has the asset.
            onLoaded?.Invoke(null);
        }
    }
}
