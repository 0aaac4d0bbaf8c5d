/*
 * Saves deformable-surface maps to binary files in the DeformableSurfaces folder under streaming
 * assets and relays them over the network. Saving copies the surface's render texture into an
 * ARGB32 texture, then writes the pixel count followed by each pixel's red channel as a float.
 * Loading reverses this and blits the result into the surface's render texture. On the sending
 * side, every recorded file is streamed to a client in chunks; on the receiving side, each file is
 * rebuilt from those chunks, its name is recorded and OnFilesInPI is raised. _loadedTexturesFiles
 * is the shared list of file names read by saving, receiving, sending and removal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using TellaDor.Services;
using TellaDor.Services.Network.Messages;

using UnityEngine;
using UnityEngine.Networking;

public class TextureManager
{
    ICoroutineService _coroutineService;

    public delegate void FilesInPI(string file);
    public event FilesInPI OnFilesInPI;

    public int writtingBufferSize = 512;
    public int writtingBufferSizeNet = 16000;

    private string _folder = "/DeformableSurfaces/";
    private string _scenary;
    /// <summary>
    /// Names of files written to the folder. Each name appears at most once because every addition
    /// checks Contains first.
    /// </summary>
    private List<string> _loadedTexturesFiles = new List<string>();

    /// <summary>
    /// Holds partially received network textures, keyed by surface id, until all pixelsLength
    /// values have arrived.
    /// </summary>
    Dictionary<int, List<float>> texturesDictionary = new Dictionary<int, List<float>>();

    public TextureManager(ICoroutineService coroutineService, string scenary)
    {
        _coroutineService = coroutineService;
        _scenary = scenary;

        // Creating the folder here keeps FileMode.Create from failing later on a missing
        // directory.
        if (!Directory.Exists(GetPath("")))
        {
            Directory.CreateDirectory(GetPath(""));
        }
    }

    public List<string> LoadedTexturesFiles
    {
        get { return _loadedTexturesFiles; }
    }

    string GetPath(string filename)
    {
        return Application.streamingAssetsPath + _folder + filename;
    }

    public void SaveTexture(DeformableSurface deformableSurface)
    {
        // The surface's GameObject name serves both as the file name and as the list entry.
        string path = GetPath(deformableSurface.name);
        TextureFormat format = deformableSurface.Data.MapsQuality;
        StoreTexture(path, deformableSurface.DeformRt, format);

        if (!_loadedTexturesFiles.Contains(deformableSurface.name))
        {
            _loadedTexturesFiles.Add(deformableSurface.name);
        }
    }

    public void LoadTexture(DeformableSurface deformableSurface)
    {
        string path = GetPath(deformableSurface.name);
        TextureFormat format = deformableSurface.Data.MapsQuality;
        LoadTexture(path, deformableSurface.DeformRt, format);
    }

    /// <summary>
    /// A coroutine variant of StoreTexture that spreads the work across frames. It waits one frame
    /// after each of the blit, texture creation, readback and GetPixels, then one more every
    /// writtingBufferSize floats written.
    /// </summary>
    IEnumerator<float> StoreBinaryTexture(string path, RenderTexture _rt, TextureFormat format)
    {
        float time = Time.deltaTime;

        RenderTexture _color = new RenderTexture(_rt.width, _rt.height, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(_rt, _color);
        yield return CoroutineUtils.WaitForTheNextFrame();

        Texture2D pngTexture = new Texture2D(_color.width, _color.height, TextureFormat.ARGB32, false);
        yield return CoroutineUtils.WaitForTheNextFrame();

        RenderTexture.active = _color;
        pngTexture.ReadPixels(new Rect(0, 0, _color.width, _color.height), 0, 0);
        pngTexture.Apply();
        RenderTexture.active = null;
        yield return CoroutineUtils.WaitForTheNextFrame();

        Color[] pixels = pngTexture.GetPixels();
        yield return CoroutineUtils.WaitForTheNextFrame();

        using (BinaryWriter binary = new BinaryWriter(File.Open(path, FileMode.Create)))
        {
            binary.Write(pixels.Length);

            int counter = 0;
            foreach (Color c in pixels)
            {
                binary.Write(c.r);

                counter++;
                if (counter >= writtingBufferSize)
                {
                    counter = 0;
                    yield return CoroutineUtils.WaitForTheNextFrame();
                }
            }
            binary.Close();
        }

        Debug.Log("Stored time " + path + (Time.realtimeSinceStartup - time));

        pngTexture = null;
        DestroyRenderTexture(_color);
    }

    /// <summary>
    /// The coroutine counterpart of LoadTexture. It reads writtingBufferSize floats per frame and
    /// copies the result into rt with Graphics.CopyTexture instead of Blit.
    /// </summary>
    IEnumerator<float> LoadBinaryTexture(string filename, RenderTexture rt, TextureFormat format)
    {
        float time = 0;

        Texture2D texture = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);

        if (File.Exists(filename))
        {
            using (BinaryReader binary = new BinaryReader(File.Open(filename, FileMode.Open)))
            {
                int length = binary.ReadInt32();
                Color[] pixels = new Color[length];

                int counter = 0;
                for (int i = 0; i < length; i++)
                {
                    pixels[i].r = binary.ReadSingle();

                    counter++;
                    if (counter >= writtingBufferSize)
                    {
                        counter = 0;
                        yield return CoroutineUtils.WaitForTheNextFrame();
                    }
                }
                yield return CoroutineUtils.WaitForTheNextFrame();

                texture.SetPixels(pixels);
                yield return CoroutineUtils.WaitForTheNextFrame();

                texture.Apply();
                pixels = null;
            }
        }

        Debug.Log("Loaded " + filename + " time " + (Time.realtimeSinceStartup - time));
        Graphics.CopyTexture(texture, rt);
        texture = null;
    }

    /// <summary>
    /// A synchronous save. The blit converts the surface's render texture to ARGB32 before
    /// readback, and only the red channel is kept. For example, a 512×512 map produces a 4-byte
    /// count of 262144 followed by 262144 floats, about 1 MB.
    /// </summary>
    void StoreTexture(string path, RenderTexture _rt, TextureFormat format)
    {
        //First we copy the current RT into a ARGB32 texture
        RenderTexture _color = new RenderTexture(_rt.width, _rt.height, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(_rt, _color);

        float time = Time.realtimeSinceStartup;

        Texture2D pngTexture = new Texture2D(_color.width, _color.height, TextureFormat.ARGB32, false);

        // ReadPixels reads from RenderTexture.active, so the copy must be made active first;
        // active is then reset to null.
        RenderTexture.active = _color;
        pngTexture.ReadPixels(new Rect(0, 0, _color.width, _color.height), 0, 0);
        pngTexture.Apply();
        RenderTexture.active = null;

        Color[] pixels = pngTexture.GetPixels();

        using (BinaryWriter binary = new BinaryWriter(File.Open(path, FileMode.Create)))
        {
            binary.Write(pixels.Length);

            foreach (Color c in pixels)
            {
                binary.Write(c.r);
            }
            binary.Close();
        }

        Debug.Log("Stored time " + path + (Time.realtimeSinceStartup - time));

        UnityEngine.Object.Destroy(pngTexture);
        DestroyRenderTexture(_color);
    }

    /// <summary>
    /// Rebuilds a red-only texture from the file, leaving green, blue and alpha at 0, then blits it
    /// into rt. If the file is absent, the reading step is skipped, but the new texture is still
    /// blitted.
    /// </summary>
    void LoadTexture(string filename, RenderTexture rt, TextureFormat format)
    {
        float time = Time.realtimeSinceStartup;
        Texture2D texture = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);

        if (File.Exists(filename))
        {
            using (BinaryReader binary = new BinaryReader(File.Open(filename, FileMode.Open)))
            {
                int length = binary.ReadInt32();
                Color[] pixels = new Color[length];

                for (int i = 0; i < length; i++)
                {
                    pixels[i].r = binary.ReadSingle();
                }

                texture.SetPixels(pixels);
                texture.Apply();
            }
        }

        Graphics.Blit(texture, rt);
        Debug.Log("Loaded " + filename + " time " + (Time.realtimeSinceStartup - time));
        UnityEngine.Object.Destroy(texture);
        texture = null;
    }

    public void SendNetTextures(INetworkMessageService _netMessage, NetworkMessage netMsg)
    {
        _coroutineService.StartCoroutine(this, SendNetTexture(_netMessage, netMsg));
    }
    /// <summary>
    /// For each recorded file, reads the stored floats back and sends them to the requesting
    /// connection in chunks of writtingBufferSizeNet, waiting half a second after each message. The
    /// id comes from the digits in the file name, and files that do not exist are skipped. For
    /// example, 40000 values go out as 16000, 16000 and 8000, and each message also carries the
    /// total of 40000.
    /// </summary>
    IEnumerator<float> SendNetTexture(INetworkMessageService _netMessage, NetworkMessage netMsg)
    {
        for (int i = 0; i < LoadedTexturesFiles.Count; i++)
        {
            string path = GetPath(LoadedTexturesFiles[i]);
            int id = GetIndex(LoadedTexturesFiles[i]);
            

            if (File.Exists(path))
            {
                using (BinaryReader binary = new BinaryReader(File.Open(path, FileMode.Open)))
                {
                    int pixelsLength = binary.ReadInt32();

                    List<float> chunk = new List<float>();

                    int counter = 0;
                    for (int j = 0; j < pixelsLength; j++)
                    {
                        chunk.Add(binary.ReadSingle());

                        counter++;
                        // The second condition flushes the final partial chunk when j reaches the
                        // last index.
                        if (counter >= writtingBufferSizeNet || j >= pixelsLength - 1)
                        {

                            _netMessage.ServerSendMessageToClient(netMsg.conn, NetMessageType.DEFORMABLEMESH_INITIALSTATUS, new DefSurfInitialStatusMessage(id, pixelsLength, chunk.Count, chunk.ToArray()));

                            counter = 0;
                            chunk.Clear();

                            yield return CoroutineUtils.WaitForSeconds(0.5f);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes every non-digit character and parses what remains, e.g. city_ds_7(Clone) gives 7. A
    /// name with no digits makes int.Parse throw.
    /// </summary>
    int GetIndex(string filename)
    {
        return int.Parse(Regex.Replace(filename, "[^0-9]", ""));
    }

    /// <summary>
    /// The receiving end of SendNetTexture. It appends each chunk under its id. Once at least
    /// pixelsLength values are collected, it writes the file in the same count-then-floats layout
    /// that StoreTexture uses, drops the buffer, records the name and notifies listeners.
    /// </summary>
    public void ReadNetTexture(DefSurfInitialStatusMessage message)
    {
        List<float> receivedValues;
        if (texturesDictionary.TryGetValue(message.id, out receivedValues))
        {
            receivedValues.AddRange(message.texture);
        }
        else
        {
            texturesDictionary.Add(message.id, message.texture.ToList<float>());
            receivedValues = texturesDictionary[message.id];
        }

        // Incomplete textures stay buffered. Because chunks are simply appended, they must arrive
        // in order.
        if (receivedValues.Count < message.pixelsLength)
            return;

        string filename = GetFilename(message.id);

        using (BinaryWriter binary = new BinaryWriter(File.Open(GetPath(filename), FileMode.Create)))
        {

            binary.Write(receivedValues.Count);

            foreach (float c in receivedValues)
            {
                binary.Write(c);
            }

            binary.Close();
        }

        texturesDictionary.Remove(message.id);
        if (!_loadedTexturesFiles.Contains(filename))
        {
            _loadedTexturesFiles.Add(filename);
        }

        // The event fires only after the file is fully written, and it passes the file name rather
        // than the full path.
        if(ObjectUtil.IsNotNull(OnFilesInPI))
            OnFilesInPI(filename);
    }

    /// <summary>
    /// Builds the name from the lower-cased _scenary, then _ds_, the id and (Clone). For example,
    /// id 7 with _scenary City gives city_ds_7(Clone), which GetIndex maps back to 7.
    /// </summary>
    string GetFilename(int id)
    {
        return _scenary.ToLower() + "_ds_" + id + "(Clone)";
    }


    /// <summary>
    /// Deletes the whole folder with its contents and sets the list to null. After this, no method
    /// that uses the list may be called.
    /// </summary>
    public void Release()
    {
        string path = GetPath("");

        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }

        _loadedTexturesFiles.Clear();
        _loadedTexturesFiles = null;
    }

    /// <summary>
    /// Deletes only the recorded files and empties the list. The folder and any other files stay in
    /// place, so the instance remains usable.
    /// </summary>
    public void RemoveFiles()
    {
        string path = GetPath("");

        foreach (var file in _loadedTexturesFiles)
        {
            File.Delete(path + "/" + file);
        }
        _loadedTexturesFiles.Clear();
    }

    void DestroyRenderTexture(RenderTexture rt)
    {
        rt.DiscardContents();
        rt.Release();

        rt = null;
    }
}
